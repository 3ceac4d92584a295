/*
 * Event data for one cache event: its kind plus the entry's path, source, size and access count.
 * All values are set once through the constructor and are read-only after that.
 */
using System;

namespace CYDAVIK.CacheServices.V1.Events
{
    public class CacheEventArgs : EventArgs
    {
        public CacheEventType EventType { get; }
        public string FilePath { get; }
        public string SourcePath { get; }
        public int Size { get; }
        public int AccessCount { get; }

        public CacheEventArgs(CacheEventType eventType, string filePath, string sourcePath, int size, int accessCount)
        {
            EventType   = eventType;
            FilePath    = filePath;
            SourcePath  = sourcePath;
            Size        = size;
            AccessCount = accessCount;
        }
    }
}
