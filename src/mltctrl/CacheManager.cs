using System;
using System.Runtime.Caching;

namespace mltctrl
{
    /// <summary>
    /// Process-wide cache (MemoryCache.Default); durations are in seconds. Entries are stored as
    /// objects, so T only types what is read back.
    /// </summary>
    public static class CacheManager<T>
    {
        static MemoryCache Cache => MemoryCache.Default;

        /// <summary>
        /// The cached value, or the loader's value cached for the given seconds (sliding when asked).
        /// </summary>
        public static T Get(string key, Func<T> loader, int seconds, bool slidingExpiration)
        {
            var cached = Cache.Get(key);
            if (cached is T value)
                return value;

            value = loader();
            if (value != null)
                Add(key, value, seconds, slidingExpiration);
            return value;
        }

        /// <summary>
        /// The cached value, or default(T) when absent or of another type.
        /// </summary>
        public static T GetOnly(string key)
        {
            return Cache.Get(key) is T value ? value : default(T);
        }

        public static void Add(string key, object value, int seconds, bool slidingExpiration = false)
        {
            if (value == null)
                return;
            var policy = slidingExpiration
                ? new CacheItemPolicy { SlidingExpiration = TimeSpan.FromSeconds(seconds) }
                : new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(seconds) };
            Cache.Set(key, value, policy);
        }

        public static void Remove(string key)
        {
            Cache.Remove(key);
        }
    }
}
