/*
 * Thrown for a CacheFile that cannot be stored because the size limit is met, and keeps that file.
 * The message reads CacheKey, so cacheFile must not be null.
 */
using System;
using CYDAVIK.CacheServices.V1.Payloads;

namespace CYDAVIK.CacheServices.V1.Exceptions
{
    public class CacheSizeLimitMetException : Exception
    {
        public CacheFile CacheFile { get; }

        public CacheSizeLimitMetException(CacheFile cacheFile)
            : base($"Cache size limit met, cannot store key: {cacheFile.CacheKey}")
        {
            CacheFile = cacheFile;
        }
    }
}
