// Stand-in for UnityEngine.Localization.Tables.TableReference and TableEntryReference (Unity
// Localization package): a table named by its collection name, an entry by its key or id.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        [SerializeField]
        string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName ?? "";

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };

        public override string ToString() => TableCollectionName;
    }

    [Serializable]
    public struct TableEntryReference
    {
        [SerializeField]
        string m_Key;
        [SerializeField]
        long m_KeyId;

        public string Key => m_Key;
        public long KeyId => m_KeyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public override string ToString() => m_Key ?? m_KeyId.ToString();
    }
}
