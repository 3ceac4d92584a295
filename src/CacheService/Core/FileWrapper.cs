/*
 * Forwards each IFileIO call unchanged to the matching System.IO.File method, so code written
 * against IFileIO works on real files. Any exception thrown by System.IO reaches the caller
 * unchanged.
 */
using CYDAVIK.CacheServices.V1.Interfaces;

namespace CYDAVIK.CacheServices.V1.Core
{
    public class FileWrapper : IFileIO
    {
        public bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public void WriteAllText(string path, string contents)
        {
            System.IO.File.WriteAllText(path, contents);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            // File.WriteAllBytes creates or overwrites the file but does not create missing
            // folders.
            System.IO.File.WriteAllBytes(path, bytes);
        }

        public void Delete(string path)
        {
            System.IO.File.Delete(path);
        }
    }
}
