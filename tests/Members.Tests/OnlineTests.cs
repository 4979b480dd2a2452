/*
 * Tests the online list, which holds one row per session, both through the Onlines front end and
 * through a PismireDbOnline provider built directly. View records a page view for a session, as
 * each request would. The constructor makes sure an anonymous group exists and sets the anonymous
 * nickname, because anonymous rows are checked for that nickname and that group's icon. The tests
 * cover updates to a known session, hidden state, lookups by ID, session and member, expiry
 * through Clear, and paging and ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pismire;
using Pismire.Components;
using Pismire.Exceptions;
using Pismire.Providers;
using Pismire.Querys;
using Xunit;

namespace MembersTests
{
    [Collection("site")]
    public class OnlineTests
    {
        public OnlineTests()
        {
            Site.Enter();
            SiteSettings settings = PismireRuntime.CurrentSiteSettings;
            settings.AnonymousNickName = "Guest";
            // Created only when unset, since the settings outlast each test in the collection.
            if (settings.AnonymousGroupID < 1)
            {
                settings.AnonymousGroupID = Groups.Create(MemberTests.NewGroup("Guests")).ID;
            }
        }

        static Online View(string session, string location)
        {
            Online online = new Online(session, location, "/" + location + ".aspx");
            Onlines.SetOnline(online);
            return online;
        }

        [Fact]
        public void MemoryOnlines()
        {
            Online first = View("mem-a", "Home");
            Assert.Equal("Guest", first.NickName);
            Assert.Equal("Guests.gif", first.OnlineIcon);
            // The sign-in IP comes from the request set up by Site.Enter.
            Assert.Equal("127.0.0.1", first.SignIP);
            Assert.True(Onlines.SetHiddenState("mem-a", true));
            Assert.True(Onlines.SetOnlineLocation("mem-a", "Board", "/board.aspx"));
            // For an unknown session the setters return false rather than throwing.
            Assert.False(Onlines.SetHiddenState("mem-none", true));

            // A page view of a known session updates its row and keeps its hidden state.
            Online again = View("mem-a", "List");
            // A second view of the same session keeps the row's ID and the hidden flag set
            // earlier.
            Assert.Equal(first.ID, again.ID);
            Online read = Onlines.GetOnline(first.ID);
            Assert.Equal("List", read.LocationText);
            Assert.True(read.IsHidden);
            Assert.Equal(first.ID, Onlines.GetOnline("mem-a").ID);

            Online member = new Online("mem-b", "Home", "/home.aspx");
            member.MemberID = 42;
            Onlines.SetOnline(member);
            Assert.Equal("mem-b", Onlines.GetOnlineByMemberID(42).SessionID);
            Assert.True(Onlines.IsOnline(42));

            OnileQuery query = new OnileQuery();
            query.IsAnonymous = QueryBoolComparison.True;
            int count = Onlines.RecordCount(query);
            // Moving the member row's activity 21 minutes back and saving it lets Clear drop that
            // row, while the session viewed just before stays.
            member.LastActivityTime = DateTime.Now.AddMinutes(-21);
            Onlines.SetOnline(member);
            Onlines.Clear();
            Assert.Null(Onlines.GetOnline("mem-b"));
            Assert.NotNull(Onlines.GetOnline("mem-a"));
            // The count was taken while the dropped row was still listed, so one fewer is
            // expected.
            Assert.Equal(count - 1, Onlines.RecordCount(query));

            first.SignIP = "127.0.0";
            // An incomplete IP is refused on save.
            Assert.Throws<PismireException>(delegate { Onlines.SetOnline(first); });
        }

        [Fact]
        public void DbOnlines()
        {
            PismireDbOnline db = new PismireDbOnline();
            // Sets a TimeOut of 20, so a row whose activity is 21 minutes back is past it.
            db.Initialize("db", new System.Collections.Specialized.NameValueCollection { { "TimeOut", "20" } });
            new System.Configuration.Provider.ProviderCollection().Add(db);
            Online a = db.SetOnline(new Online("db-a", "Home", "/home.aspx"));
            Online b = new Online("db-b", "Home", "/home.aspx");
            b.MemberID = 7;
            b.IsAnonymous = false;
            db.SetOnline(b);
            a.LocationText = "Board";
            a.IsHidden = true;
            db.SetOnline(a);
            Online read = db.GetOnline(a.ID);
            Assert.Equal("Board", read.LocationText);
            // The stored row has no nickname of its own; the anonymous nickname is expected on
            // read.
            Assert.Equal("Guest", read.NickName);
            Assert.True(read.IsHidden);
            Assert.Equal(a.ID, db.GetOnline("db-a").ID);
            Assert.Equal(b.ID, db.GetOnlineByMemberID(7).ID);

            OnileQuery query = new OnileQuery();
            query.IsAnonymous = QueryBoolComparison.Any;
            query.Order = SortOrder.Ascending;
            query.SortBy = SortOnlineBy.SignTime;
            // Sorted by sign time ascending with one row skipped, the page holds only the second
            // row. The out count and RecordCount both report the two rows regardless of paging.
            query.FirstResult = 1;
            query.ReadRecordCount = true;
            int recordCount;
            Assert.Equal(b.ID, db.GetOnlines(query, out recordCount).Single().ID);
            Assert.Equal(2, recordCount);
            Assert.Equal(2, db.RecordCount(query));

            a.LastActivityTime = DateTime.Now.AddMinutes(-21);
            db.SetOnline(a);
            db.Clear();
            Assert.Null(db.GetOnline(a.ID));
            // Only the row pushed past the timeout is removed, leaving one.
            Assert.Equal(1, db.RecordCount(query));
        }

        [Fact]
        public void MemoryOnlinesPage()
        {
            for (int i = 1; i <= 3; i++)
            {
                Online online = new Online("page-" + i, "Home", "/home.aspx");
                online.IsAnonymous = false;
                // Activity is set i minutes ahead, so the expected order puts the newest activity
                // first: page-3, page-2, page-1. Skipping one leaves page-2 and page-1.
                online.LastActivityTime = DateTime.Now.AddMinutes(i);
                Onlines.SetOnline(online);
            }
            OnileQuery query = new OnileQuery();
            query.FirstResult = 1;
            query.MaxResults = 5;
            List<Online> page = Onlines.GetOnlines(query);
            Assert.Equal(new[] { "page-2", "page-1" }, page.ConvertAll(delegate(Online o) { return o.SessionID; }));

            query.ReadRecordCount = true;
            // Ascending with one result and one row skipped gives page-2. The record count ignores
            // paging and still reports 3.
            query.Order = SortOrder.Ascending;
            query.MaxResults = 1;
            int recordCount;
            page = Onlines.GetOnlines(query, out recordCount);
            Assert.Equal(3, recordCount);
            Assert.Equal("page-2", page[0].SessionID);
            Assert.Equal(3, Onlines.RecordCount(query));
        }
    }
}
