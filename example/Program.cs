/*
 * Builds a cache service over the JSON and log services and prints how many entries it held before
 * any store. It then subscribes a console handler, stores two entries, reads one back and prints
 * the total size, so the handler sees every store and the read. Each step reports its result
 * through a Then callback on the promise it returns.
 */
using System;
using System.Text;
using CYDAVIK.CacheServices.V1.Core;
using CYDAVIK.CacheServices.V1.Interfaces;
using CYDAVIK.CacheServices.V1.Payloads;
using CYDAVIK.JsonServices.V1.Core;
using CYDAVIK.LogServices.V1.Core;

ICacheService cacheService = new CacheService(new JsonService(), new LogService());
Console.WriteLine($"Found {cacheService.CacheManifest.Files.Count} cached entries");
cacheService.CacheEvent += (sender, cacheEventArgs) =>
    Console.WriteLine($"CacheEvent {cacheEventArgs.EventType}: {cacheEventArgs.FilePath}, {cacheEventArgs.Size} bytes");

// No FilePath is set here, and the tests expect such bytes to be written at the key name under
// AppCache.
cacheService.StoreOnDisk(new CacheFile { CacheKey = "greeting", SourcePath = "example" }, Encoding.UTF8.GetBytes("Hello from the cache"))
    .Then(() => Console.WriteLine("Stored greeting"));
cacheService.StoreOnDisk(new CacheFile { CacheKey = "logo", FilePath = "images/logo.png", Priority = 1 }, new byte[] { 137, 80, 78, 71 })
    .Then(() => Console.WriteLine("Stored logo at images/logo.png"));

CacheFile greeting = cacheService.GetCacheFile("greeting");
cacheService.ReadFromDisk(greeting)
    .Then(data => Console.WriteLine($"Read greeting: \"{Encoding.UTF8.GetString(data)}\", access count {greeting.AccessCount}"));
Console.WriteLine($"Total cached: {cacheService.GetTotalCachedDataOnDisk()} bytes");
