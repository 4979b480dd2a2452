/*
 * Drives the static Caches API through the policies in the test HeyCacher.config: the default
 * aspnet one, a file provider writing under FileCache, and two Enterprise Library ones. All tests
 * share one process-wide cache, so each uses its own key prefix, and several flush or remove what
 * they add. Tests that need Caches to be used for the first time run in a new AppDomain through
 * InFreshDomain. There the code hands its outcome back with SetData under "result". Some tests
 * start threads that race on the same keys and count every exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using HeyCacher;
using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using Xunit;

// HeyCacher.config beside the tests: aspnet (default, policy Memory), file (policies File, FileSliding),
// entlib (policy Ent), entlib2 (policy Ent2, its own manager).
public class CacheTests
{
    [Fact]
    public void AspnetByDefaultPolicyNamedPolicyAndCacheTack()
    {
        Caches.Flush();
        // Add on a key that is already present returns the cached value and does not store "b".
        Assert.Equal("a", Caches.Add("h1", "a"));
        Assert.Equal("a", Caches.Add("h1", "b"));
        Assert.True(Caches.Set("h1", "c"));
        Assert.Equal("c", Caches.Get("h1"));
        Assert.True(Caches.Set("Memory", "h1p", 1));
        Assert.Equal(1, Caches.Get("Memory", "h1p", null));
        // The default Count sees h1 and h1p, since Memory is the default policy.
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
    public void EightThreadsMakingTheirFirstCallsAtOnce()
    {
        // The value checked is the number of threads that caught an exception, read back from the
        // fresh domain.
        Assert.Equal(0, InFreshDomain(EightFirstCalls));
    }

    static void EightFirstCalls()
    {
        int failed = 0;
        ManualResetEvent go = new ManualResetEvent(false);
        Thread[] threads = new Thread[8];
        for (int i = 0; i < threads.Length; i++)
        {
            // All eight threads wait on one event, so their first Gets start together in a domain
            // that has not touched Caches. Each thread makes 10000 Gets, and an exception ends
            // that thread and is counted once.
            threads[i] = new Thread(delegate() { go.WaitOne(); try { for (int j = 0; j < 10000; j++) Caches.Get("h1"); } catch (Exception) { Interlocked.Increment(ref failed); } });
            threads[i].Start();
        }
        go.Set();
        foreach (Thread t in threads) t.Join();
        // The count goes into domain data because DoCallBack returns nothing.
        AppDomain.CurrentDomain.SetData("result", failed);
    }

    static object InFreshDomain(CrossAppDomainDelegate run)
    {
        // The new domain copies the current SetupInformation, so it reads the same config but
        // starts with its own static Caches state.
        AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
        // Unloading in finally discards the domain and its statics even when the callback throws.
        try { domain.DoCallBack(run); return domain.GetData("result"); }
        finally { AppDomain.Unload(domain); }
    }

    // the indexers and the CacheTack that each call is given; a serialized value compared with the cached one
    [Fact]
    public void IndexersAndTheCacheTackOfEachCall()
    {
        // The indexer as the very first call in a fresh domain must store a value that a static
        // Get then finds.
        Assert.Equal("v", InFreshDomain(IndexerFirst));
        CacheTack tack = new CacheTack(null);
        // The SavePath is relative to the FileCache root, as the File.Exists check below shows.
        tack.SavePath = "h1/tack.bin";
        tack.PolicyNames = new string[] { "File" };
        Caches caches = new Caches();
        caches["h1i", tack] = "v";
        Assert.True(File.Exists("FileCache/h1/tack.bin"));
        Assert.Equal("v", caches["h1i", tack]);
        Assert.True(Caches.Remove("File", "h1i", tack));
        Assert.True(Caches.Set("h1r", (object)"w", tack, CacheItemPriority.High, null));
        Assert.Equal("w", Caches.Get("File", "h1r", tack));
        Assert.True(Caches.Remove("File", "h1r", tack));
        // the server's Add answers by comparing the serialized value with the one already cached
        CacheItem first = new CacheItem("h1v", "v", false, CacheItemPriority.Normal, null);
        first.SerializeValue();
        Caches.Add(first);
        CacheItem again = new CacheItem("h1v", "v", false, CacheItemPriority.Normal, null);
        again.SerializeValue();
        Assert.True(again.EqualsValue(Caches.Add(again)));
        Caches.Remove("h1v");
    }

    static void IndexerFirst()
    {
        new Caches()["h1f"] = "v";
        AppDomain.CurrentDomain.SetData("result", Caches.Get("h1f"));
    }

    [Fact]
    public void DependenciesSetWhileTheirHostIsSet()
    {
        int failed = 0;
        Thread[] threads = new Thread[4];
        for (int i = 0; i < threads.Length; i++)
        {
            // Each of four threads registers 2000 dependants of h3rh in aspnet and sets the host
            // again after each one. Dependency setup thus races with the host being replaced, and
            // any exception is counted.
            threads[i] = new Thread(delegate() { try { for (int j = 0; j < 2000; j++) { Caches.SetDependency("h3r" + j, new string[] { "aspnet" }, "h3rh", new string[] { "aspnet" }); Caches.Set("h3rh", "v"); } } catch (Exception) { Interlocked.Increment(ref failed); } });
            threads[i].Start();
        }
        foreach (Thread t in threads) t.Join();
        Assert.Equal(0, failed);
    }

    [Fact]
    public void ExpirationsAndPrioritiesFromConfigAndCaller()
    {
        // With no caller values, the Sliding policy supplies priority High and exactly one
        // SlidingTime.
        Caches.Set("Sliding", "h2s", "v");
        CacheItem item = Caches.GetCacheItem("Sliding", "h2s", null);
        Assert.Equal(CacheItemPriority.High, item.Priority);
        Assert.IsType<SlidingTime>(Assert.Single(item.Expirations));
        Caches.Set("Ent", "h2e", "v");
        List<string> names = new List<string>();
        foreach (ICacheItemExpiration e in Caches.GetCacheItem("Ent", "h2e", null).Expirations) names.Add(e.GetType().Name);
        names.Sort();
        // The type names are sorted so the check does not depend on the order in which the Ent
        // policy lists its expirations.
        Assert.Equal("AbsoluteTime,ExtendedFormatTime,FileDependency,NeverExpired", string.Join(",", names));
        // the caller's AbsoluteTime holds over the policy's own (Memory's 2099) and beside Sliding's
        Caches.Set("h2a", (object)"v", new AbsoluteTime(TimeSpan.FromSeconds(1)));
        Assert.True(Caches.Set("Sliding", "h2b", (object)"v", new AbsoluteTime(TimeSpan.FromSeconds(1))));
        string dep = Path.GetTempFileName();
        Caches.Set("Ent", "h2f", (object)"v", new FileDependency(dep));
        Assert.Equal("v", Caches.Get("Ent", "h2f", null));
        // Moving the file's last-write time, even backwards, makes the dependent item read as
        // absent.
        File.SetLastWriteTime(dep, DateTime.Now.AddMinutes(-5));
        Assert.Null(Caches.Get("Ent", "h2f", null));
        Thread.Sleep(1500);
        // After 1.5 s the caller's 1 s AbsoluteTime has ended h2a. h2e, which has only Ent's
        // configured expirations, is still there.
        Assert.Null(Caches.Get("h2a"));
        Assert.Equal("v", Caches.Get("Ent", "h2e", null));
    }

    [Fact]
    public void DependencyAliasAndRefreshEvent()
    {
        string seen = "";
        // The handler appends "key:type;" for each event, so the event order can be checked as one
        // string.
        CacheRefreshHandler handler = delegate(object s, RefreshEventArgs e) { seen += e.CacheKey + ":" + e.RefreshType + ";"; };
        Events.CacheRefresh += handler;
        Caches.Set("h3host", "a");
        Caches.Set("h3dep", "b");
        Caches.SetDependency("h3dep", "h3host");
        Caches.SetAliasName("h3host", "h3alias");
        Caches.Remove("h3host");
        Events.CacheRefresh -= handler;
        Assert.Null(Caches.Get("h3dep"));
        // The alias still resolves to the host key after the host is removed.
        Assert.Equal("h3host", Caches.GetKeyByAliasName("h3alias"));
        // the host's removal first removes its dependants from every provider
        Assert.StartsWith("h3host:Update;h3dep:Update;h3dep:Remove;", seen);
        Assert.EndsWith("h3host:Remove;", seen);
    }

    [Fact]
    public void SetDependencyAsTheFirstCall()
    {
        // SetDependency as the first call in a fresh domain must return true.
        Assert.Equal(true, InFreshDomain(SetDependencyFirst));
    }

    static void SetDependencyFirst()
    {
        AppDomain.CurrentDomain.SetData("result", Caches.SetDependency("h3d", "h3h", true));
    }

    [Fact]
    public void DependencyInAProviderThatDoesNotExist()
    {
        // A dependant in the provider "nosuch" must not make Set or Remove of the host fail.
        Caches.SetDependency("h3d", new string[] { "nosuch" }, "h3n", new string[] { "aspnet" });
        Assert.True(Caches.Set("h3n", "v"));
        Assert.True(Caches.Remove("h3n"));
    }

    [Fact]
    public void FileProviderOnDiskAndScavenger()
    {
        CacheTack tack = new CacheTack("h4/item.bin");
        Assert.True(Caches.Set("File", "h4", "v", tack));
        // The tack's path lands under FileCache, and Remove deletes the file again.
        Assert.True(File.Exists("FileCache/h4/item.bin"));
        Assert.Equal("v", Caches.Get("File", "h4", tack));
        Assert.True(Caches.Remove("File", "h4", tack));
        Assert.False(File.Exists("FileCache/h4/item.bin"));
        Caches.Set("File", "h4s", (object)"v", new SlidingTime(TimeSpan.FromSeconds(1)));
        Caches.Set("File", "h4f", "v");
        Assert.True(Caches.Contains("File", "h4s"));
        // After 3 s, h4s is gone because it has not been read since its 1 s sliding window began.
        // h4f, stored with no caller expiration, stays.
        Thread.Sleep(3000);
        Assert.False(Caches.Contains("File", "h4s"));
        Assert.Equal("v", Caches.Get("File", "h4f", null));
        // the working directory on another volume than the cache root
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = "/dev/shm";
        try { Caches.Flush("File"); }
        finally { Environment.CurrentDirectory = cwd; }
        // Back in the original directory, FileCache must be gone, so Flush reached the cache root
        // while the current directory was elsewhere.
        Assert.False(Directory.Exists("FileCache"));
    }

    [Fact]
    public void FileAddAndSetAtASavePathAndReadsWhileWriting()
    {
        // Add and Set look at the SavePath's file: Add keeps what is there, Set drops the old expiration
        CacheTack tack = new CacheTack("h4/kept.bin");
        Assert.True(Caches.Set("File", "h4k", (object)"a", tack, new AbsoluteTime(TimeSpan.FromSeconds(1))));
        Assert.Equal("a", Caches.Add("File", "h4k", "b", tack));
        // Set replaces the value and drops the 1 s expiration, so h4k still reads "c" after the
        // sleep.
        Assert.True(Caches.Set("File", "h4k", "c", tack));
        CacheTack expired = new CacheTack("h4/expired.bin");
        Caches.Set("File", "h4e", (object)"a", expired, new AbsoluteTime(TimeSpan.FromSeconds(1)));
        Thread.Sleep(1500);
        Assert.Equal("c", Caches.Get("File", "h4k", tack));
        // Add over an expired item whose file is still there stores the new value
        Assert.Equal("b", Caches.Add("File", "h4e", "b", expired));
        // a file name longer than the file system takes: the write ends and reports failure
        bool written = true;
        // The name is 300 'l's plus ".bin", 304 characters. A background thread joined for at most
        // 5 s makes a hanging write fail the assertion instead of blocking the run.
        Thread longName = new Thread(delegate() { written = Caches.Set("File", "h4l", "v", new CacheTack(new string('l', 300) + ".bin")); });
        longName.IsBackground = true;
        longName.Start();
        Assert.True(longName.Join(5000) && !written);
        // reads while another thread sets the same key give the value or nothing, never an error
        string big = new string('x', 100000);
        bool stop = false;
        // The writer stores the 100000-character value until stop is set; finally sets stop and
        // waits up to 5 s for the writer to end.
        Thread writer = new Thread(delegate() { while (!stop) Caches.Set("File", "h4w", big); });
        writer.IsBackground = true;
        writer.Start();
        try
        {
            for (int i = 0; i < 1000; i++)
            {
                object read = Caches.Get("File", "h4w", null);
                Assert.True(read == null || big.Equals(read));
            }
        }
        finally { stop = true; writer.Join(5000); }
    }

    [Fact]
    public void FileItemsExpireOnTheirOwnAndReadsRenewSlidingOnes()
    {
        Caches.Set("FileSliding", "h4a", "v");
        Caches.Set("FileSliding", "h4b", "v");
        // Five reads 500 ms apart keep h4a alive for about 2.5 s, while h4b is never read and
        // expires. FileSliding's window must therefore lie between half a second and that span.
        for (int i = 0; i < 5; i++)
        {
            Thread.Sleep(500);
            Assert.Equal("v", Caches.Get("FileSliding", "h4a", null));
        }
        Assert.Null(Caches.Get("FileSliding", "h4b", null));
    }

    [Fact]
    public void EnterpriseLibraryProvider()
    {
        // Flushing first makes the count below start from an empty Ent store.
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
        // Ent2 has its own manager, so flushing it leaves h5 in Ent.
        Caches.Flush("Ent2");
        Assert.True(Caches.Contains("Ent", "h5"));
        Caches.Flush("Ent");
        Assert.Equal(0, Caches.Count("Ent"));
    }
}
