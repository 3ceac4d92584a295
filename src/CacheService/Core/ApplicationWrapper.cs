/*
 * Exposes the engine's persistent data folder through an interface so the cache root can be
 * swapped.
 */
using CYDAVIK.CacheServices.V1.Interfaces;
using Application = UnityEngine.Application;

namespace CYDAVIK.CacheServices.V1.Core
{
    public class ApplicationWrapper : IApplication
    {
        public string persistentDataPath => Application.persistentDataPath;
    }
}
