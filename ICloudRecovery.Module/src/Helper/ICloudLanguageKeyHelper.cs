/*
 * Maps translation and resource keys to the module's ICR_-prefixed form and looks them up with a
 * fallback. The prefixed key is tried first; if it misses and the prefix was actually added, the
 * original key is tried.
 */
using AppService.Component;
using System;
using System.Windows;

namespace ICloudRecovery.Module.Helper
{
    internal static class ICloudLanguageKeyHelper
    {
        internal const string Prefix = "ICR_";

        internal static bool ShouldPrefix(string key)
        {
            // Keys are prefixed only when non-blank, not DisplayName or CultureName, and not
            // already prefixed: Normalize("Cancel") gives "ICR_Cancel", while "ICR_Cancel" is
            // returned unchanged.
            return !string.IsNullOrWhiteSpace(key)
                && !string.Equals(key, "DisplayName", StringComparison.Ordinal)
                && !string.Equals(key, "CultureName", StringComparison.Ordinal)
                && !key.StartsWith(Prefix, StringComparison.Ordinal);
        }

        internal static string Normalize(string key)
        {
            if (!ShouldPrefix(key))
            {
                return key;
            }

            return Prefix + key;
        }

        internal static string GetString(ILanguageService languageService, string key)
        {
            if (languageService == null || string.IsNullOrWhiteSpace(key))
            {
                return key;
            }

            var normalizedKey = Normalize(key);
            var result = languageService.GetString(normalizedKey);
            // A result equal to the looked-up key is treated as a miss.
            if (!string.Equals(result, normalizedKey, StringComparison.Ordinal))
            {
                return result;
            }

            return normalizedKey != key ? languageService.GetString(key) : result;
        }

        internal static object TryFindResource(string key)
        {
            if (Application.Current == null || string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            var normalizedKey = Normalize(key);
            var result = Application.Current.TryFindResource(normalizedKey);
            if (result != null)
            {
                return result;
            }

            return normalizedKey != key ? Application.Current.TryFindResource(key) : result;
        }
    }
}
