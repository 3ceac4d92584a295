/*
 * File existence, text and byte reads and writes, and deletion; FileWrapper passes each to
 * System.IO.File.
 */
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface IFileIO
    {
        bool Exists(string path);
        string ReadAllText(string path);
        byte[] ReadAllBytes(string path);
        void WriteAllText(string path, string contents);
        void WriteAllBytes(string path, byte[] bytes);
        void Delete(string path);
    }
}
