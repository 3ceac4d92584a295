/*
 * Takes the folder part of a path string.
 */
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface IPathIO
    {
        string GetDirectoryName(string path);
    }
}
