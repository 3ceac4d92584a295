/*
 * Forwards directory name lookups to System.IO.Path so path handling can be replaced.
 */
using CYDAVIK.CacheServices.V1.Interfaces;

namespace CYDAVIK.CacheServices.V1.Core
{
    public class PathWrapper : IPathIO
    {
        public string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }
    }
}
