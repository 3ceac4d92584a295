/*
 * Describes one cached entry: its lookup key, optional relative FilePath and SourcePath, byte
 * size, read count and eviction priority. The lock flag is a private field reached only through
 * GetIsLocked and SetIsLocked. The tests expect a locked entry never to be evicted.
 */
namespace CYDAVIK.CacheServices.V1.Payloads
{
    public class CacheFile
    {
        public string CacheKey { get; set; }
        public string FilePath { get; set; }
        public string SourcePath { get; set; }
        public int Size { get; set; }
        public int AccessCount { get; set; }
        public int Priority { get; set; }

        private bool _isLocked;

        public bool GetIsLocked()
        {
            return _isLocked;
        }

        public void SetIsLocked(bool isLocked)
        {
            _isLocked = isLocked;
        }
    }
}
