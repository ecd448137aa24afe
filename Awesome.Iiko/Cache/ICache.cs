using System.Collections.Generic;

namespace Awesome.Iiko.Cache
{
    /// <summary>
    /// Values kept by key; Get gives null when the key is absent.
    /// </summary>
    public interface ICache<T>
        where T : class
    {
        void Set(string key, T value);

        T Get(string key);

        IEnumerable<KeyValuePair<string, T>> GetAll();

        void Remove(string key);
    }
}
