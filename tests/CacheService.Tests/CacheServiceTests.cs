/*
 * Tests the cache service end to end on the real disk. Each test gets a fresh temporary folder
 * that becomes the current directory, a service opened there, and a list of every CacheEvent
 * raised after that. Helpers open a second service over the same folder to check what was saved,
 * store zero-filled payloads of a given size while catching failures, and list keys in
 * GetCacheFiles order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYDAVIK.CacheServices.V1.Core;
using CYDAVIK.CacheServices.V1.Events;
using CYDAVIK.CacheServices.V1.Exceptions;
using CYDAVIK.CacheServices.V1.Interfaces;
using CYDAVIK.CacheServices.V1.Payloads;
using CYDAVIK.JsonServices.V1.Core;
using CYDAVIK.LogServices.V1.Core;
using Xunit;

namespace CYDAVIK.CacheServices.V1.Tests
{
    // One class, so that xunit runs these one after another: each moves the current directory.
    public class CacheServiceTests : IDisposable
    {
        /// <summary>
        /// This is read before the constructor changes the current directory, so Dispose can put it
        /// back.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A random name under the temp path keeps each test's folder apart from the others.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly ICacheService _cacheService;
        private readonly List<CacheEventArgs> _events = new List<CacheEventArgs>();

        public CacheServiceTests()
        {
            Directory.CreateDirectory(_folder);
            // The tests read AppCache/... relative to the current directory, so the switch has to
            // come before Open.
            Directory.SetCurrentDirectory(_folder);
            _cacheService = Open();
            // The handler is subscribed after Open, so any event raised while the service is built
            // is not recorded.
            _cacheService.CacheEvent += (sender, cacheEventArgs) => _events.Add(cacheEventArgs);
        }

        public void Dispose()
        {
            // The process leaves the folder before the folder is deleted with everything in it.
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(_folder, true);
        }

        private static ICacheService Open()
        {
            return new CacheService(new JsonService(), new LogService());
        }

        /// <summary>
        /// Returns null when the store succeeds. Catch is added only after StoreOnDisk returns, so
        /// a failure is caught only if the promise has already failed. The stub promise then runs
        /// the callback at once.
        /// </summary>
        private Exception Store(string key, int size, int priority = 0)
        {
            Exception failure = null;
            _cacheService.StoreOnDisk(new CacheFile { CacheKey = key, Priority = priority }, new byte[size])
                .Catch(exception => failure = exception);
            return failure;
        }

        private string[] Keys(bool includePermanant)
        {
            return _cacheService.GetCacheFiles(includePermanant).Select(cacheFile => cacheFile.CacheKey).ToArray();
        }

        [Fact]
        public void Open_WritesManifestAndReloadsIt()
        {
            // Building the service alone is expected to write the manifest.
            Assert.True(File.Exists("AppCache/manifest.json"));
            Store("a", 3);
            // The read raises AccessCount to 1, so the reload can show that the count was saved.
            _cacheService.ReadFromDisk(_cacheService.GetCacheFile("a"));

            CacheFile reloaded = Open().GetCacheFile("a");

            Assert.Equal(3, reloaded.Size);
            Assert.Equal(1, reloaded.AccessCount);

            // A truncated manifest and an empty one should each load as an empty manifest, not
            // throw.
            foreach (string damaged in new[] { "{\"Files\": [", "" })
            {
                File.WriteAllText("AppCache/manifest.json", damaged);
                Assert.Empty(Open().CacheManifest.Files);
            }
        }

        [Fact]
        public void Store_WritesAtFilePathOrKey_ResolvesAndRaisesStored()
        {
            bool resolved = false;
            // FilePath has a subfolder, so the write has to create AppCache/images first.
            _cacheService.StoreOnDisk(new CacheFile { CacheKey = "logo", FilePath = "images/logo.png" }, new byte[] { 1, 2, 3 })
                .Then(() => resolved = true);
            Store("plain", 2);

            Assert.True(resolved);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes("AppCache/images/logo.png"));
            Assert.Equal(2, File.ReadAllBytes("AppCache/plain").Length);
            // The logo store ran first, so it is _events[0], and its Size is the 3 bytes written.
            Assert.Equal(CacheEventType.Stored, _events[0].EventType);
            Assert.Equal(3, _events[0].Size);
        }

        [Fact]
        public void Read_ResolvesBytesRaisesLoadedAndCounts_MissingFileFailsAndIsDropped()
        {
            _cacheService.StoreOnDisk(new CacheFile { CacheKey = "a" }, new byte[] { 7, 8 });
            byte[] read = null;
            // Then is added after the read has settled, so the stub promise sets read at once,
            // before the asserts.
            _cacheService.ReadFromDisk(_cacheService.GetCacheFile("a")).Then(data => read = data);

            Assert.Equal(new byte[] { 7, 8 }, read);
            Assert.Equal(CacheEventType.Loaded, _events.Last().EventType);
            Assert.Equal(1, _cacheService.GetCacheFile("a").AccessCount);

            // Deleting the file behind the service's back leaves a manifest entry with no bytes.
            File.Delete("AppCache/a");
            Exception failure = null;
            _cacheService.ReadFromDisk(_cacheService.GetCacheFile("a")).Catch(exception => failure = exception);

            Assert.IsType<MissingCacheFileException>(failure);
            // A failed read is also expected to drop the stale entry.
            Assert.False(_cacheService.HasCacheFile("a"));
        }

        [Fact]
        public void LookUp_FindsPresentKeys_OrdersByPriorityThenAccessThenSizeDescending()
        {
            Store("x", 5, 1);
            Store("y", 5);
            Store("z", 2);
            Store("w", 8);
            _cacheService.ReadFromDisk(_cacheService.GetCacheFile("y"));

            Assert.True(_cacheService.HasCacheFile("x"));
            Assert.Equal("x", _cacheService.GetCacheFile("x").CacheKey);
            Assert.False(_cacheService.HasCacheFile("absent"));
            Assert.Null(_cacheService.GetCacheFile("absent"));
            // Trace: w, z and y have priority 0 and x has 1. w (size 8) and z (size 2) have
            // AccessCount 0, so the larger one comes first. y was read once, so it comes after
            // them. x comes last because its priority is highest.
            Assert.Equal(new[] { "w", "z", "y", "x" }, Keys(true));
        }

        [Fact]
        public void SizeLimit_EvictsLowestPriorityUntilItFits_FailsWhenNothingCanMakeRoom()
        {
            // Trace with a limit of 100 bytes. a (40) and b (40) make 80. c (50) would make 130,
            // so a, the lowest priority, is evicted, leaving 90. d (90) evicts b and then c to
            // fit. e (150) cannot fit even in an empty cache, so it fails and d stays.
            _cacheService.SetMaxCacheSize(100);
            Store("a", 40, 0);
            Store("b", 40, 1);

            Assert.Null(Store("c", 50, 2));
            Assert.Equal(new[] { "b", "c" }, Keys(true));
            Assert.False(File.Exists("AppCache/a"));

            Assert.Null(Store("d", 90, 3));
            Assert.Equal(new[] { "d" }, Keys(true));

            Exception failure = Store("e", 150, 4);
            Assert.IsType<CacheSizeLimitMetException>(Assert.IsType<FailedToWriteCacheException>(failure).InnerException);
            Assert.Equal(CacheEventType.Failed, _events.Last().EventType);
            Assert.Equal(new[] { "d" }, Keys(true));
        }

        [Fact]
        public void Protection_PermanentAndLockedFilesAreNeverEvicted()
        {
            _cacheService.SetMaxCacheSize(100);
            // The tests expect locked entries to count as neither clearable nor non-clearable;
            // only permanent ones are non-clearable.
            _cacheService.SetPermanenceForPriority(5);
            Store("permanent", 30, 5);
            Store("locked", 30);
            Store("clearable", 30, 1);
            // The locked entry has priority 0, so without the lock it would be the first to be
            // evicted.
            _cacheService.GetCacheFile("locked").SetIsLocked(true);

            Assert.Equal(new[] { "clearable" }, Keys(false));
            Assert.Equal(30, _cacheService.GetClearableCacheDataOnDisk());
            Assert.Equal(30, _cacheService.GetNonClearableCacheDataOnDisk());

            // Trace: 90 plus 35 is 125, and evicting "clearable" (30) gives 95, which fits. For
            // "too big", 95 plus 45 is 140, and only "new" (35) can be cleared, giving 105. That
            // is still over the limit, so the store fails and nothing is evicted.
            Assert.Null(Store("new", 35, 2));
            Assert.NotNull(Store("too big", 45, 2));
            Assert.Equal(new[] { "locked", "new", "permanent" }, Keys(true).OrderBy(key => key));
        }

        [Fact]
        public void Removal_RemoveClearAllCachePriorityAndClearAllCache()
        {
            Store("a", 1, 1);
            Store("b", 1, 1);
            Store("c", 1, 2);
            Store("d", 1, 3);

            // Remove should delete both the file and its manifest entry.
            _cacheService.Remove(_cacheService.GetCacheFile("a"));
            Assert.False(File.Exists("AppCache/a"));
            Assert.False(_cacheService.HasCacheFile("a"));

            _cacheService.ClearAllCachePriority(1);
            // a is gone already, so clearing priority 1 removes only b. The rest keep priority
            // order.
            Assert.Equal(new[] { "c", "d" }, Keys(true));

            _cacheService.ClearAllCache();
            // Only the manifest file should be left in the folder, and reopening shows the cleared
            // state was saved.
            Assert.Equal(new[] { "AppCache/manifest.json" }, Directory.GetFiles("AppCache"));
            Assert.Empty(Open().CacheManifest.Files);
        }
    }
}
