/*
 * Kinds of event reported through CacheEventArgs.EventType.
 */
namespace CYDAVIK.CacheServices.V1.Events
{
    public enum CacheEventType
    {
        Stored,
        Loaded,
        Failed,
        Exception
    }
}
