/*
 * Keeps a disk cache under the persistent data folder, with a JSON manifest that records each
 * file's key, path, size, priority and access count. Setup runs in both constructors: the folder
 * is created if missing and the manifest is loaded, or written fresh. Reads and writes return
 * promises that are settled before the method returns, and nearly every change to the manifest is
 * followed by Save(). When a write would pass the size limit, files outside permanent priorities
 * are evicted in priority, access and size order, and the write is retried once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYDAVIK.CacheServices.V1.Events;
using CYDAVIK.CacheServices.V1.Exceptions;
using CYDAVIK.CacheServices.V1.Interfaces;
using CYDAVIK.CacheServices.V1.Payloads;
using CYDAVIK.JsonServices.V1.Interfaces;
using CYDAVIK.LogServices.Interfaces.V1.Interfaces;
using CYDAVIK.Promises.V1.Core;
using CYDAVIK.Promises.V1.Interfaces;

namespace CYDAVIK.CacheServices.V1.Core
{
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Manifest lives at the cache root; the file format joins the root with a file's relative
        /// path.
        /// </summary>
        private const string _cacheManifestFormat = "{0}/manifest.json";
        private const string _cacheFileFormat = "{0}/{1}";

        /// <summary>
        /// Zero, the default until SetMaxCacheSize is called, turns off the size limit.
        /// </summary>
        private int _maxCacheSize;
        
        public event CacheEventHandler CacheEvent;
        public CacheManifest CacheManifest => _cacheManifest;
        public string CachePath => _application.persistentDataPath + "/AppCache";
        
        private CacheManifest _cacheManifest = new CacheManifest();
        /// <summary>
        /// Priorities registered here are kept out of eviction and out of the clearable total.
        /// </summary>
        private List<int> _permanantPriorities = new List<int>();
        
        private readonly IApplication _application;
        private readonly IDirectoryIO _directoryIO;
        private readonly IFileIO _fileIO;
        private readonly IPathIO _pathIO;
        private readonly IJsonService _jsonService;
        private readonly ILogService _logService;

        public CacheService(IJsonService jsonService, ILogService logService)
        {
            _application = new ApplicationWrapper();
            _directoryIO = new DirectoryWrapper();
            _fileIO      = new FileWrapper();
            _pathIO      = new PathWrapper();
            
            _jsonService = jsonService;
            _logService  = logService;
            
            Initialize();
        }

        /// <summary>
        /// Takes every IO dependency from outside so disk and path access can be replaced.
        /// </summary>
        public CacheService(IApplication application, IDirectoryIO directoryIO, IFileIO fileIO, IPathIO pathIO, IJsonService jsonService, ILogService logService)
        {
            _application = application;
            _directoryIO = directoryIO;
            _fileIO      = fileIO;
            _pathIO      = pathIO;
            
            _jsonService = jsonService;
            _logService  = logService;
            
            Initialize();
        }

        /// <summary>
        /// The folder must exist before LoadCacheManifest, which may write a new manifest there.
        /// </summary>
        private void Initialize()
        {
            SetupCacheFolder();
            LoadCacheManifest();
        }
        
        private void SetupCacheFolder()
        {
            if (!_directoryIO.Exists(CachePath))
            {
                _directoryIO.CreateDirectory(CachePath);
            }
        }

        private void LoadCacheManifest()
        {
            string manifestLocation = string.Format(_cacheManifestFormat, CachePath);
            
            Log("CacheService: Cache Location: {0}", manifestLocation);
            if (_fileIO.Exists(manifestLocation))
            {
                try
                {
                    string text = _fileIO.ReadAllText(manifestLocation);
                    // A null deserialize result keeps the current empty manifest; a read or parse
                    // failure is only logged and also leaves it in place.
                    _cacheManifest = _jsonService.Deserialize<CacheManifest>(text) ?? _cacheManifest;
                }
                catch(Exception exception)
                {
                    LogException(exception);
                }
            }
            else
            {
                // No manifest yet, so an empty one is written straight away.
                Save();
            }
        }

        public CacheFile GetCacheFile(string key)
        {
            for (int i = 0; i < _cacheManifest.Files.Count; i++)
            {
                if (_cacheManifest.Files[i].CacheKey == key)
                {
                    return _cacheManifest.Files[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Updates every entry with the key, not just the first, in case the manifest holds
        /// duplicates.
        /// </summary>
        private void IncrementAccess(string cacheKey)
        {
            for (int i = 0; i < _cacheManifest.Files.Count; i++)
            {
                if (_cacheManifest.Files[i].CacheKey == cacheKey)
                {
                    _cacheManifest.Files[i].AccessCount++;
                }
            }
        }
        
        public bool HasCacheFile(string key)
        {
            for (int i = 0; i < _cacheManifest.Files.Count; i++)
            {
                if (_cacheManifest.Files[i].CacheKey == key)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Missing files and read errors both drop the entry from the manifest and fail the
        /// promise, so a stale entry is never returned twice.
        /// </summary>
        public IPromiseBase<byte[]> ReadFromDisk(CacheFile cacheFile)
        {
            Promise<byte[]> returnValue = new Promise<byte[]>();

            string fileLocation = string.Format(_cacheFileFormat, CachePath, cacheFile.FilePath);
            
            if (!_fileIO.Exists(fileLocation))
            {
                _cacheManifest.Remove(cacheFile.CacheKey);
                Save();
                Log("CacheService: File does not exist at path: {0}, removing from manifest.", fileLocation);
                returnValue.Fail(new MissingCacheFileException(cacheFile));
                return returnValue;
            }
            
            try
            {
                byte[] data = _fileIO.ReadAllBytes(fileLocation);
                returnValue.Resolve(data);
                
                Log("CacheService: Load from disk => " + fileLocation);
                // The event carries the access count from before this read, since IncrementAccess
                // runs afterwards.
                RaiseCacheEvent(new CacheEventArgs(CacheEventType.Loaded, cacheFile.FilePath, cacheFile.SourcePath, data.Length, cacheFile.AccessCount));
                IncrementAccess(cacheFile.CacheKey);
                Save();

                return returnValue;
            }
            catch (System.IO.IOException exception)
            {
                Log("CacheService: Exception encountered while attempting to read file at path: {0}, removing from manifest.", fileLocation);
                LogException(exception);
                RaiseCacheEvent(new CacheEventArgs(CacheEventType.Exception, cacheFile.FilePath, cacheFile.SourcePath, 0, 0));
                _cacheManifest.Remove(cacheFile.CacheKey);
                Save();
                returnValue.Fail(exception);
                return returnValue;
            }
        }

        public IPromiseBase StoreOnDisk(CacheFile cacheFile, byte[] data)
        {
            return StoreOnDisk(cacheFile, data, false);
        }

        /// <summary>
        /// Counts the manifest sizes, not the real disk. With a limit of 1000, 900 cached and 100
        /// new bytes, the total reaches 1000, so the write is refused.
        /// </summary>
        public bool CanCacheBytesAgainstMaxCacheSize(int bytes)
        {
            if (_maxCacheSize == 0) return true;
            if (GetTotalCachedDataOnDisk() + bytes >= _maxCacheSize) return false;
            return true;
        }

        /// <summary>
        /// A failed size check or IOException frees space and retries once with isRetry true, so a
        /// second failure ends in FailedToWriteCacheException.
        /// </summary>
        private IPromiseBase StoreOnDisk(CacheFile cacheFile, byte[] data, bool isRetry)
        {
            Promise returnValue = new Promise();

            try
            {
                // Size is set before the check so the manifest entry matches the bytes written.
                cacheFile.Size = data.Length;

                if (CanCacheBytesAgainstMaxCacheSize(data.Length))
                {
                    // write to disk
                    string fileLocation = GetFullCacheFilePath(cacheFile);
                    
                    EnsureFolderPath(cacheFile);
                    
                    Log("CacheService: Write to disk => " + fileLocation);
                    _fileIO.WriteAllBytes(fileLocation, data);

                    OnStoreToDiskSuccess(cacheFile, data, returnValue);
                }
                else if (!isRetry && CanClearRoomFor(data.Length) && ClearCacheForSpace(data.Length))
                {
                    // Eviction already happened in the condition; the retry saves the trimmed
                    // manifest and forwards its outcome.
                    RetryStoreOnDisk(cacheFile, data, returnValue);
                }
                else
                {
                    // Thrown into the catch below, where it becomes a FailedToWriteCacheException
                    // on the promise.
                    throw new CacheSizeLimitMetException(cacheFile);
                }
            }
            catch (Exception exception)
            {
                // Only IO errors get the evict-and-retry path; any other exception fails at once.
                if (exception is System.IO.IOException && !isRetry && CanClearRoomFor(data.Length) && ClearCacheForSpace(data.Length))
                {
                    RetryStoreOnDisk(cacheFile, data, returnValue);
                }
                else
                {
                    LogCacheEventException(exception, CacheEventType.Failed, cacheFile, data.Length, 0);
                    returnValue.Fail(new FailedToWriteCacheException(cacheFile, exception));
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The retry settles its promise before returning, so wiring Then and Catch afterwards
        /// hands its outcome to the caller's promise.
        /// </summary>
        private void RetryStoreOnDisk(CacheFile cacheFile, byte[] data, IPromise promise)
        {
            Save();
            IPromiseBase retryPromise = StoreOnDisk(cacheFile, data, true);
            retryPromise.Then(promise.Resolve);
            retryPromise.Catch(promise.Fail);
        }

        private void OnStoreToDiskSuccess(CacheFile cacheFile, byte[] data, IPromise promise)
        {
            // Rewriting an existing key keeps its entry rather than adding a duplicate.
            if (!_cacheManifest.HasKey(cacheFile.CacheKey))
            {
                _cacheManifest.Files.Add(cacheFile);
            }

            Save();
            // A freshly stored file reports an access count of 1.
            RaiseCacheEvent(new CacheEventArgs(CacheEventType.Stored, cacheFile.FilePath, cacheFile.SourcePath, data.Length, 1));
            promise.Resolve();
        }

        private void LogCacheEventException(Exception exception, CacheEventType cacheEventType, CacheFile cacheFile, int dataLength, int accessCount)
        {
            LogException(exception);
            RaiseCacheEvent(new CacheEventArgs(cacheEventType, cacheFile.FilePath, cacheFile.SourcePath, dataLength, accessCount));
        }

        public int GetTotalCachedDataOnDisk()
        {
            int returnValue = 0;
            foreach (CacheFile cacheFile in _cacheManifest.Files)
            {
                returnValue += cacheFile.Size;
            }

            return returnValue;
        }

        /// <summary>
        /// Only files that can be evicted: outside permanent priorities and not locked.
        /// </summary>
        public int GetClearableCacheDataOnDisk()
        {
            int returnValue = 0;
            foreach (CacheFile cacheFile in GetCacheFiles(false))
            {
                returnValue += cacheFile.Size;
            }

            return returnValue;
        }

        public int GetNonClearableCacheDataOnDisk()
        {
            int returnValue = 0;
            foreach (CacheFile cacheFile in GetPermanantCacheFiles())
            {
                returnValue += cacheFile.Size;
            }

            return returnValue;
        }

        /// <summary>
        /// Tells whether eviction could make room for the given number of bytes.
        /// </summary>
        public bool CanClearRoomFor(int dataLength)
        {
            return GetFreeableDataAmount() >= dataLength;
        }

        /// <summary>
        /// Drops the manifest entry even when the file is already gone; it returns false then, so
        /// eviction does not count its size.
        /// </summary>
        public bool ClearFileFromCache(CacheFile cacheFile)
        {
            _cacheManifest.Remove(cacheFile.CacheKey);

            string fileLocation = GetFullCacheFilePath(cacheFile);
            if (_fileIO.Exists(fileLocation))
            {
                Log("CacheService: Clearning file from cache {0}", fileLocation);
                _fileIO.Delete(fileLocation);
                return true;
            }
            
            LogException(new System.IO.IOException($"Cache file does not exist at {fileLocation}"));
            return false;
        }

        public int GetFreeableDataAmount()
        {
            // Free space under the limit plus what eviction could release, never below zero. Limit
            // 1000, total 900, clearable 300 gives 1000 - 900 + 300 = 400.
            return Math.Max(_maxCacheSize - GetTotalCachedDataOnDisk() + GetClearableCacheDataOnDisk(), 0);
        }

        public bool ClearCacheForSpace(int dataLength)
        {
            // Bytes to release beyond the free room. Limit 1000, total 900 and 250 new bytes give
            // 250 - 100 = 150.
            int clearSize = dataLength - (_maxCacheSize - GetTotalCachedDataOnDisk());
            
            IEnumerable<CacheFile> cacheFilesToClear = GetCacheFiles(false);

            int totalCleared = 0;
            // Evicts cheapest first per GetCacheFiles order and stops once enough has been
            // released.
            foreach (CacheFile cacheFile in cacheFilesToClear)
            {
                if (ClearFileFromCache(cacheFile))
                {
                    totalCleared += cacheFile.Size;
                }

                if (totalCleared >= clearSize)
                {
                    return true;
                }
            }

            // The candidates ran out before the target was reached; the files deleted stay
            // deleted.
            return false;
        }

        /// <summary>
        /// Write errors are logged and swallowed, so memory and disk can differ until the next
        /// successful save.
        /// </summary>
        public void Save()
        {
            string manifestLocation = string.Format(_cacheManifestFormat, CachePath);
            try
            {
                _fileIO.WriteAllText(manifestLocation, _jsonService.Serialize(_cacheManifest));
            }
            catch(Exception exception)
            {
                LogException(exception);
            }
        }
        
        /// <summary>
        /// A null log service silences all logging without failing.
        /// </summary>
        private void Log(string format, params object[] args)
        {
            _logService?.InfoFormat(format, args);
        }

        private void LogException(Exception exception)
        {
            _logService?.Fatal("CacheServices: Exception caught.", exception);
        }

        /// <summary>
        /// Defaults an empty FilePath to the cache key and writes that back onto the file, so later
        /// calls see the same path.
        /// </summary>
        public string GetFullCacheFilePath(CacheFile cacheFile)
        {
            if (string.IsNullOrEmpty(cacheFile.FilePath))
            {
                cacheFile.FilePath = cacheFile.CacheKey;
            }

            string fileLocation = string.Format(_cacheFileFormat, CachePath, cacheFile.FilePath);
            return fileLocation;
        }

        /// <summary>
        /// Creates the parent folder of nested relative paths before writing.
        /// </summary>
        public void EnsureFolderPath(CacheFile cacheFile)
        {
            string fileLocation = GetFullCacheFilePath(cacheFile);

            if (!_directoryIO.Exists(_pathIO.GetDirectoryName(fileLocation)))
            {
                _directoryIO.CreateDirectory(_pathIO.GetDirectoryName(fileLocation));
            }
        }
        
        public void AddCacheFileToManifest(CacheFile cacheFile)
        {
            if (!_cacheManifest.HasKey(cacheFile.CacheKey))
            {
                _cacheManifest.Files.Add(cacheFile);
            }

            Save();
        }

        /// <summary>
        /// The entry is dropped by key inside ClearFileFromCache and again as an object here, then
        /// the manifest is saved once.
        /// </summary>
        public void Remove(CacheFile cacheFile)
        {
            ClearFileFromCache(cacheFile);
            _cacheManifest.Files.Remove(cacheFile);
            Save();
        }

        public void RaiseCacheEvent(CacheEventArgs cacheEventArgs)
        {
            CacheEvent?.Invoke(this, cacheEventArgs);
        }

        public void ClearAllCache()
        {
            // Iterates backwards because Remove shrinks the list during the loop.
            for(int i = _cacheManifest.Files.Count - 1; i >= 0; i--)
            {
                Remove(_cacheManifest.Files[i]);
            }
        }

        public void ClearAllCachePriority(int priority)
        {
            for (int i = _cacheManifest.Files.Count - 1; i >= 0; i--)
            {
                if (_cacheManifest.Files[i].Priority == priority)
                {
                    Remove(_cacheManifest.Files[i]);
                }
            }
        }

        /// <summary>
        /// Adding the same priority twice has no effect.
        /// </summary>
        public void SetPermanenceForPriority(int priority)
        {
            if (!_permanantPriorities.Contains(priority))
            {
                _permanantPriorities.Add(priority);
            }
        }

        public IEnumerable<CacheFile> GetPermanantCacheFiles()
        {
            return _cacheManifest.Files
                .Where(cacheFile => _permanantPriorities.Contains(cacheFile.Priority))
                .OrderBy(cacheFile => cacheFile.Priority)
                .ThenBy(cacheFile => cacheFile.AccessCount)
                .ThenByDescending(cacheFile => cacheFile.Size);
        }
        
        /// <summary>
        /// Lowest priority, then fewest accesses, then largest size comes first; this order decides
        /// what eviction takes.
        /// </summary>
        public IEnumerable<CacheFile> GetCacheFiles(bool includePermanant)
        {
            return includePermanant ? 
                _cacheManifest.Files
                    .OrderBy(cacheFile => cacheFile.Priority)
                    .ThenBy(cacheFile => cacheFile.AccessCount)
                    .ThenByDescending(cacheFile => cacheFile.Size) : 
                
                _cacheManifest.Files
                    .Where(cacheFile => !_permanantPriorities.Contains(cacheFile.Priority) && !cacheFile.GetIsLocked())
                    .OrderBy(cacheFile => cacheFile.Priority)
                    .ThenBy(cacheFile => cacheFile.AccessCount)
                    .ThenByDescending(cacheFile => cacheFile.Size);
        }

        /// <summary>
        /// Passing 0 turns the limit off again.
        /// </summary>
        public void SetMaxCacheSize(int numOfBytes)
        {
            _maxCacheSize = numOfBytes;
        }
    }
}
