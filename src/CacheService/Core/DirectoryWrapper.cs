/*
 * Exposes System.IO.Directory's existence check and folder creation through IDirectoryIO.
 */
using CYDAVIK.CacheServices.V1.Interfaces;

namespace CYDAVIK.CacheServices.V1.Core
{
    public class DirectoryWrapper : IDirectoryIO
    {
        public bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }
    }
}
