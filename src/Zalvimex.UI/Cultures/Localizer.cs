/*
 * Holds one process-wide Localizer, which caches one LocalizedEntry per key. LoadCulture swaps the
 * language dictionary, raises a change for indexer bindings, then refreshes every cached entry.
 * Bindings to the indexer and to an entry's Value therefore both re-read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using SharedResources = Zalvimex.Common.Shared.Cultures.Resources;

namespace Zalvimex.Cultures
{
    /// <summary>
    /// The application's translations: the current culture's Assets/Lang dictionary first, then the
    /// shared resources. A key found in neither comes back as itself.
    /// </summary>
    public class Localizer : INotifyPropertyChanged
    {
        public static Localizer Instance { get; } = new();

        private readonly Dictionary<string, LocalizedEntry> _entries = new();
        private ResourceDictionary? _languageDictionary;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string this[string key]
        {
            get
            {
                // Only string values count; a value of another type falls through to the shared
                // resources.
                if (_languageDictionary != null && _languageDictionary.TryGetValue(key, out var value) && value is string text)
                {
                    return text;
                }

                return SharedResources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
            }
        }

        /// <summary>
        /// One entry per key, whose Value follows the culture.
        /// </summary>
        public LocalizedEntry Entry(string key)
        {
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var entry))
                {
                    // Because entries are cached, repeated calls for a key return the same object,
                    // which LoadCulture can later reach to refresh.
                    entry = new LocalizedEntry(key);
                    _entries[key] = entry;
                }

                return entry;
            }
        }

        internal void LoadCulture(CultureInfo culture)
        {
            // Without a running Avalonia application no dictionary is loaded, and lookups use the
            // shared resources only.
            _languageDictionary = Application.Current == null
                ? null
                : (ResourceDictionary)AvaloniaXamlLoader.Load(new Uri($"avares://Zalvimex.UI/Assets/Lang/Resources.{culture.Name}.axaml"));

            // "Item[]" is the property name that tells indexer bindings to re-read.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));

            List<LocalizedEntry> entries;
            lock (_entries)
            {
                // Entries are copied under the lock and refreshed outside it, so a handler that
                // calls Entry does not alter the collection being looped over.
                entries = new List<LocalizedEntry>(_entries.Values);
            }

            foreach (var entry in entries)
            {
                entry.Refresh();
            }
        }
    }

    public class LocalizedEntry : INotifyPropertyChanged
    {
        public LocalizedEntry(string key)
        {
            Key = key;
        }

        public string Key { get; }

        /// <summary>
        /// Value is not stored: each read asks Localizer.Instance again, so Refresh only has to
        /// announce the change.
        /// </summary>
        public string Value => Localizer.Instance[Key];

        public event PropertyChangedEventHandler? PropertyChanged;

        internal void Refresh()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public override string ToString() => Value;
    }
}
