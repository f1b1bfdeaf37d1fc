// Replacement for the maker's Torrozo.Core singleton: one lazily created instance of T.
using System;

namespace Torrozo.Core.Util
{
    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}
