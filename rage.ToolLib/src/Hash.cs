using System;

namespace rage.ToolLib
{
    /// <summary>
    /// A 32-bit hash of a name (one-at-a-time hash over the lower-cased characters), so the same
    /// name in any casing gives the same Key; every other character, separators included, counts.
    /// </summary>
    public class Hash
    {
        private String m_value;

        public String Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                uint key = 0;
                foreach (char c in value.ToLowerInvariant())
                {
                    key += c;
                    key += key << 10;
                    key ^= key >> 6;
                }
                key += key << 3;
                key ^= key >> 11;
                key += key << 15;
                Key = key;
            }
        }

        public uint Key { get; private set; }
    }
}
