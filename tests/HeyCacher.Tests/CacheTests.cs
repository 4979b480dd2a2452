using System;
using System.IO;
using System.Linq;
using System.Threading;
using HeyCacher;
using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using Xunit;

// HeyCacher.config beside the tests: aspnet (default, policy Memory), file (policy File), entlib (policy Ent).
public class CacheTests
{
    [Fact]
    public void H1_AspnetByDefaultPolicyNamedPolicyAndCacheTack()
    {
        Caches.Flush();
        Assert.Equal("a", Caches.Add("h1", "a"));
        Assert.Equal("a", Caches.Add("h1", "b"));
        Assert.True(Caches.Set("h1", "c"));
        Assert.Equal("c", Caches.Get("h1"));
        Assert.True(Caches.Set("Memory", "h1p", 1));
        Assert.Equal(1, Caches.Get("Memory", "h1p", null));
        Assert.Equal(2, Caches.Count());
        Assert.True(Caches.Remove("h1"));
        Assert.False(Caches.Contains("h1"));
        // a CacheTack whose AvailableIn holds the Mark routes to its policies, another stays on the default
        Assert.True(Caches.Set("h1t", (object)"x", new CacheTack(null, new[] { "RealStore" }, "File")));
        Assert.True(Caches.Contains("File", "h1t") && !Caches.Contains("h1t"));
        Assert.True(Caches.Set("h1o", (object)"x", new CacheTack(null, new[] { "Elsewhere" }, "File")));
        Assert.True(Caches.Contains("h1o") && !Caches.Contains("File", "h1o"));
        Caches.Flush();
        Assert.Equal(0, Caches.Count());
    }

    [Fact]
    public void H2_ExpirationsAndPrioritiesFromConfigAndCaller()
    {
        Caches.Set("Sliding", "h2s", "v");
        CacheItem item = Caches.GetCacheItem("Sliding", "h2s", null);
        Assert.Equal(CacheItemPriority.High, item.Priority);
        Assert.IsType<SlidingTime>(Assert.Single(item.Expirations));
        Caches.Set("Ent", "h2e", "v");
        Assert.Equal("AbsoluteTime,ExtendedFormatTime,FileDependency,NeverExpired",
            string.Join(",", Caches.GetCacheItem("Ent", "h2e", null).Expirations.Select(e => e.GetType().Name).OrderBy(n => n)));
        Caches.Set("h2a", (object)"v", new AbsoluteTime(TimeSpan.FromSeconds(1)));
        string dep = Path.GetTempFileName();
        Caches.Set("Ent", "h2f", (object)"v", new FileDependency(dep));
        Assert.Equal("v", Caches.Get("Ent", "h2f", null));
        File.SetLastWriteTime(dep, DateTime.Now.AddMinutes(-5));
        Assert.Null(Caches.Get("Ent", "h2f", null));
        Thread.Sleep(1500);
        Assert.Null(Caches.Get("h2a"));
        Assert.Equal("v", Caches.Get("Ent", "h2e", null));
    }

    [Fact]
    public void H3_DependencyAliasAndRefreshEvent()
    {
        string seen = "";
        CacheRefreshHandler handler = (s, e) => seen += e.CacheKey + ":" + e.RefreshType + ";";
        Events.CacheRefresh += handler;
        Caches.Set("h3host", "a");
        Caches.Set("h3dep", "b");
        Caches.SetDependency("h3dep", "h3host");
        Caches.SetAliasName("h3host", "h3alias");
        Caches.Remove("h3host");
        Events.CacheRefresh -= handler;
        Assert.Null(Caches.Get("h3dep"));
        Assert.Equal("h3host", Caches.GetKeyByAliasName("h3alias"));
        // the host's removal first removes its dependants from every provider
        Assert.StartsWith("h3host:Update;h3dep:Update;h3dep:Remove;", seen);
        Assert.EndsWith("h3host:Remove;", seen);
    }

    [Fact]
    public void H4_FileProviderOnDiskAndScavenger()
    {
        CacheTack tack = new CacheTack("h4/item.bin");
        Assert.True(Caches.Set("File", "h4", "v", tack));
        Assert.True(File.Exists("FileCache/h4/item.bin"));
        Assert.Equal("v", Caches.Get("File", "h4", tack));
        Assert.True(Caches.Remove("File", "h4", tack));
        Assert.False(File.Exists("FileCache/h4/item.bin"));
        Caches.Set("File", "h4s", (object)"v", new SlidingTime(TimeSpan.FromSeconds(1)));
        Caches.Set("File", "h4f", "v");
        Assert.True(Caches.Contains("File", "h4s"));
        Thread.Sleep(3000);
        Assert.False(Caches.Contains("File", "h4s"));
        Assert.Equal("v", Caches.Get("File", "h4f", null));
        Caches.Flush("File");
        Assert.False(Directory.Exists("FileCache"));
    }

    [Fact]
    public void H5_EnterpriseLibraryProvider()
    {
        Caches.Flush("Ent");
        Assert.Equal("a", Caches.Add("Ent", "h5", "a"));
        Assert.Equal("a", Caches.Add("Ent", "h5", "b"));
        Assert.True(Caches.Set("Ent", "h5", "c"));
        Assert.Equal("c", Caches.Get("Ent", "h5", null));
        Assert.True(Caches.Contains("Ent", "h5"));
        Assert.Equal(1, Caches.Count("Ent"));
        Assert.True(Caches.Remove("Ent", "h5"));
        Assert.False(Caches.Contains("Ent", "h5"));
        Caches.Set("Ent", "h5", "d");
        Caches.Flush("Ent");
        Assert.Equal(0, Caches.Count("Ent"));
    }
}
