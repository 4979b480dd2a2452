/*
 * Exercises the list of application types stored in ApplicationType.config. A predefined type is
 * found, a new type is saved and read back after Reload, a changed description is read back, and
 * Remove drops the new type. Each test first enters a fresh request through Site.Enter. Sharing
 * the "site" collection keeps these tests from running alongside the other classes that use the
 * same settings and database.
 */
using System;
using System.IO;
using System.Xml;
using Pismire;
using Pismire.Components;
using Xunit;

namespace MembersTests
{
    [Collection("site")]
    public class ApplicationTypeTests
    {
        public ApplicationTypeTests() { Site.Enter(); }

        [Fact]
        public void ApplicationTypes()
        {
            Assert.Equal("Boards and posts", ApplicationType.Get("Forum").Description);
            Assert.Null(ApplicationType.Get("Blog"));

            ApplicationType blog = new ApplicationType();
            blog.ApplicationName = "Blog";
            blog.DisplayName = "Blog";
            blog.Description = "Posts";
            blog.AddTime = new DateTime(2021, 2, 3);
            blog.Save();
            ApplicationType.Reload();
            Assert.Equal(new DateTime(2021, 2, 3), ApplicationType.Get("Blog").AddTime);
            blog.Description = "Notes";
            // No Reload is called between this Save and the Get below, so Save is expected to
            // refresh what Get returns.
            blog.Save();
            Assert.Equal("Notes", ApplicationType.Get("Blog").Description);

            // A file that cannot be read is left as it is.
            string file = PismireRuntime.ConfigPath + "\\ApplicationType.config";
            string text = File.ReadAllText(file);
            // One leading character makes the file invalid XML, so the next Save must fail on
            // parsing. The failed Save must not rewrite the file.
            File.WriteAllText(file, "x" + text);
            try
            {
                Assert.Throws<XmlException>(delegate { blog.Save(); });
                Assert.Equal("x" + text, File.ReadAllText(file));
            }
            finally
            {
                // The restore is in finally so that a failing assertion cannot leave the config
                // unreadable for later tests in the collection.
                File.WriteAllText(file, text);
            }

            // Remove reloads the list; the predefined types stay.
            ApplicationType.Remove("Blog");
            Assert.Null(ApplicationType.Get("Blog"));
            Assert.Same(ApplicationType.All, ApplicationType.Get("All"));
            Assert.NotNull(ApplicationType.Get("Forum"));
        }
    }
}
