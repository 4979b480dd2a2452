/*
 * An expiration that never fires: HasExpired always returns false, and its Create, Notify and
 * Initialize members do nothing.
 */
using System;
namespace HeyCacher.Components.Expirations
{
    [Serializable]
    public class NeverExpired : ICacheItemExpiration
    {
        public void Create(params string[] Params)
        {
        }

        public bool HasExpired()
        {
            return false;
        }

        public void Notify()
        {
        }

        public void Initialize(ExpirationItem owningCacheItem)
        {
        }
    }
}
