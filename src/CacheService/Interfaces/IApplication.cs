/*
 * Supplies a base data folder through one read-only property.
 */
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public interface IApplication
    {
        string persistentDataPath { get; }
    }
}
