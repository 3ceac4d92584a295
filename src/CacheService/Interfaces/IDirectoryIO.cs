/*
 * Checks for a folder and creates one; DirectoryWrapper implements it over System.IO.Directory.
 */
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface IDirectoryIO
    {
        bool Exists(string path);
        void CreateDirectory(string path);
    }
}
