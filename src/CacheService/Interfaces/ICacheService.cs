/*
 * Declares a disk cache. CacheFile records are kept in a CacheManifest, and their bytes are read
 * and stored through promises. Size is counted against a maximum that can be set, entries are
 * evicted to make room, and the cache can be cleared by entry, by priority or in full. CacheEvent
 * reports stores, loads and failures.
 */
using System.Collections.Generic;
using CYDAVIK.CacheServices.V1.Events;
using CYDAVIK.CacheServices.V1.Payloads;
using CYDAVIK.Promises.V1.Interfaces;

namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface ICacheService
    {
        event CacheEventHandler CacheEvent;
        CacheManifest CacheManifest { get; }
        string CachePath { get; }

        /// <summary>
        /// Per the tests, an absent key gives null rather than an exception.
        /// </summary>
        CacheFile GetCacheFile(string key);
        bool HasCacheFile(string key);
        IPromiseBase<byte[]> ReadFromDisk(CacheFile cacheFile);
        IPromiseBase StoreOnDisk(CacheFile cacheFile, byte[] data);
        bool CanCacheBytesAgainstMaxCacheSize(int bytes);
        int GetTotalCachedDataOnDisk();
        int GetClearableCacheDataOnDisk();
        int GetNonClearableCacheDataOnDisk();
        bool CanClearRoomFor(int dataLength);
        bool ClearFileFromCache(CacheFile cacheFile);
        int GetFreeableDataAmount();
        bool ClearCacheForSpace(int dataLength);
        void Save();
        string GetFullCacheFilePath(CacheFile cacheFile);
        void EnsureFolderPath(CacheFile cacheFile);
        void AddCacheFileToManifest(CacheFile cacheFile);
        void Remove(CacheFile cacheFile);
        void RaiseCacheEvent(CacheEventArgs cacheEventArgs);
        void ClearAllCache();
        void ClearAllCachePriority(int priority);
        void SetPermanenceForPriority(int priority);
        IEnumerable<CacheFile> GetPermanantCacheFiles();
        /// <summary>
        /// Per the tests, false leaves out locked entries and those whose priority is permanent.
        /// Entries come in ascending Priority, then ascending AccessCount, then descending Size.
        /// </summary>
        IEnumerable<CacheFile> GetCacheFiles(bool includePermanant);
        void SetMaxCacheSize(int numOfBytes);
    }
}
