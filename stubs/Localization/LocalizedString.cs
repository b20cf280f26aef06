// Stand-in for UnityEngine.Localization.LocalizedString (Unity Localization package): gives the text
// registered for its entry with the stand-in-only Register, else the entry key itself; arguments
// are put in with string.Format.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        [SerializeField]
        TableReference m_TableReference;
        [SerializeField]
        TableEntryReference m_TableEntryReference;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set => m_TableEntryReference = value;
        }

        public bool IsEmpty => string.IsNullOrEmpty(m_TableReference.TableCollectionName) && string.IsNullOrEmpty(EntryKey);

        string EntryKey => m_TableEntryReference.Key ?? (m_TableEntryReference.KeyId != 0 ? m_TableEntryReference.KeyId.ToString() : "");

        // Stand-in only: the text for an entry key, in every table.
        public static void Register(string key, string text) => texts[key] = text;

        // Stand-in only: the text for an entry key in one table (looked up before the key alone).
        public static void Register(string table, string key, string text) => texts[table + "/" + key] = text;

        public string GetLocalizedString() => GetLocalizedString(null);

        public string GetLocalizedString(params object[] arguments)
        {
            string key = EntryKey;
            string table = m_TableReference.TableCollectionName;
            if (!(!string.IsNullOrEmpty(table) && texts.TryGetValue(table + "/" + key, out var text)) && !texts.TryGetValue(key, out text))
                return key;
            if (arguments == null || arguments.Length == 0)
                return text;
            try
            {
                return string.Format(text, arguments);
            }
            catch (FormatException e)
            {
                Debug.LogError($"Localization: could not format \"{text}\": {e.Message}");
                return text;
            }
        }

        public override string ToString() => $"{m_TableReference}/{EntryKey}";
    }
}
