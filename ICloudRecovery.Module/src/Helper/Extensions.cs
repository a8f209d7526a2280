using System;
using System.Collections.Specialized;
using System.Net.Mail;


namespace ICloudRecovery.Module.Helper
{
    /// <summary>Class with common extension methods.</summary>
    public static  class Extensions
    {
        #region New String/NameValueCollection Extension Methods

        /// <summary>Get value by key in case of not value return empty string instead of null.</summary>
        /// <param name="collection">Name-value pair collection.</param>
        /// <param name="key">Value key.</param>
        /// <returns>Value by <param name="key">key</param> or empty string.</returns>
        public static string GetValue(this NameValueCollection collection, string key)
        {
            // Returns an empty string, never null, when the key is missing or the collection is
            // null.
            return collection.GetValue(key, string.Empty);
        }

        public static string GetValue(this NameValueCollection collection, string key, string defaultValue)
        {
            // Throws for an empty key as well as a null one, and it checks this before the
            // null-collection shortcut.
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");

            if (collection == null) return defaultValue;

            var value = collection[key];

            return value == null ? defaultValue : value;
        }
        #endregion
    }
}
