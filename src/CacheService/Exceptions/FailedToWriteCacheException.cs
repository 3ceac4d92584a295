/*
 * Wraps the exception that stopped a cache write and keeps the affected CacheFile. The tests
 * expect a CacheSizeLimitMetException as its InnerException when the size limit blocks a store.
 */
using System;
using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Exceptions
{
    public class FailedToWriteCacheException : Exception
    {
        public CacheFile CacheFile { get; }

        public FailedToWriteCacheException(CacheFile cacheFile, Exception innerException)
            : base($"Failed to write cache file for key: {cacheFile.CacheKey}", innerException)
        {
            CacheFile = cacheFile;
        }
    }
}
