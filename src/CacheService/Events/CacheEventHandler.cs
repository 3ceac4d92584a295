/*
 * Signature that CacheEvent subscribers must match, taking the sender and the event data.
 */
namespace CYDAVIK.CacheServices.V1.Events
{
    public delegate void CacheEventHandler(object sender, CacheEventArgs cacheEventArgs);
}
