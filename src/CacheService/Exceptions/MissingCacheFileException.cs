/*
 * Keeps a CacheFile that has no file on disk. The tests expect ReadFromDisk to fail with it after
 * that file has been deleted.
 */
using System;
using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Exceptions
{
    public class MissingCacheFileException : Exception
    {
        public CacheFile CacheFile { get; }

        public MissingCacheFileException(CacheFile cacheFile)
            : base($"No cache file on disk for key: {cacheFile.CacheKey}")
        {
            CacheFile = cacheFile;
        }
    }
}
