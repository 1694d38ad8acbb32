using System.Collections.Generic;

namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// What the screens remember while the program runs (the last scope chosen, ticked boxes),
    /// under keys made with string.Format.
    /// </summary>
    public static class UICache
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A key never set gives default(T).
        /// </summary>
        public static T Get<T>(string keyFormat, params object[] args)
        {
            lock (values)
            {
                return values.TryGetValue(string.Format(keyFormat, args), out var value) ? (T)value : default(T);
            }
        }

        public static void Set(string keyFormat, object value, params object[] args)
        {
            lock (values)
            {
                values[string.Format(keyFormat, args)] = value;
            }
        }
    }
}
