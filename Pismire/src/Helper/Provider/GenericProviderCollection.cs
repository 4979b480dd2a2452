using System.Configuration.Provider;

namespace Pismire.Helper.Provider
{
    /// <summary>
    /// A provider collection restricted to providers of type T. Add rejects anything else, so the
    /// cast in the indexer and the typed CopyTo both rely on that check.
    /// </summary>
    public class GenericProviderCollection<T> : ProviderCollection where T : ProviderBase
    {

        public new T this[string name]
        {
            get
            {
                return (T)base[name];
            }
        }

        public override void Add(ProviderBase provider)
        {
            if (provider == null)
                throw new System.ArgumentNullException("provider");
            if (!(provider is T))
                throw new System.ArgumentException("Invalid provider type", "provider");
            base.Add(provider);
        }

        public void CopyTo(T[] array, int index)
        {
            base.CopyTo(array, index);
        }
    }
}
