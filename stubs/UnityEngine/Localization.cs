// Stand-in for the Localization package: a string lookup answers the entry key itself, formatted
// with its arguments when some are given; locales hold values and announce a change.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        public string LocaleName { get; set; }
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTable : ScriptableObject { }

    public struct TableReference
    {
        public string TableCollectionName { get; }

        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName; }

        public static implicit operator TableReference(string name) => new TableReference(name);
    }

    public struct TableEntryReference
    {
        public string Key { get; }

        public TableEntryReference(string key, string unused = null) { Key = key; }

        public static implicit operator TableEntryReference(string key) => new TableEntryReference(key, null);
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior
    {
        UseProjectSettings,
        DontUseFallback,
        UseFallback
    }

    public class LocalizedStringDatabase
    {
        /// <summary>
        /// Unlike the package, this reads no string table or locale: the table, locale and fallback
        /// arguments are ignored.
        /// </summary>
        public string GetLocalizedString(Tables.TableReference tableReference, Tables.TableEntryReference tableEntryReference, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments)
        {
            string key = tableEntryReference.Key;
            if (arguments == null || arguments.Length == 0) return key;
            try
            {
                return string.Format(key, arguments);
            }
            catch (FormatException)
            {
                return key;
            }
        }
    }

    public class AvailableLocales
    {
        /// <summary>
        /// The locale list is fixed to these two here, whereas the Localization package fills it
        /// from the locales configured for the project.
        /// </summary>
        public List<Locale> Locales { get; } = new List<Locale>
        {
            new Locale { LocaleName = "English (en)" },
            new Locale { LocaleName = "Turkish (tr)" },
        };
    }

    public class LocalizationSettings : ScriptableObject
    {
        static Locale selected;

        public static LocalizationSettings Instance { get; } = new LocalizationSettings();
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
        public static AvailableLocales AvailableLocales { get; } = new AvailableLocales();

        public event Action<Locale> OnSelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get { return selected ?? AvailableLocales.Locales[0]; }
            set
            {
                if (selected == value) return;
                selected = value;
                Instance.OnSelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}
