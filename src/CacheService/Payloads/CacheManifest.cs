/*
 * Holds the cached entries and matches them by exact, case-sensitive CacheKey. HasKey reports
 * whether any entry matches, and Remove deletes every match, so duplicate keys all go.
 */
using System.Collections.Generic;

namespace CYDAVIK.CacheServices.V1.Payloads
{
    public class CacheManifest
    {
        public List<CacheFile> Files { get; set; } = new List<CacheFile>();

        public bool HasKey(string cacheKey)
        {
            return Files.Exists(cacheFile => cacheFile.CacheKey == cacheKey);
        }

        public void Remove(string cacheKey)
        {
            Files.RemoveAll(cacheFile => cacheFile.CacheKey == cacheKey);
        }
    }
}
