using System;

namespace rage.ToolLib
{
    /// <summary>
    /// Produces a case-insensitive 16-bit id from a name; the same name in any casing gives the
    /// same id.
    /// </summary>
    public class HashU16
    {
        public static ushort getHash(String value)
        {
            uint hash = 0;
            uint highBits;
            String upperCasevalue = value.ToUpper();
            for (var j = 0; j < upperCasevalue.Length; j++)
            {
                char c = upperCasevalue[j];
                hash = (hash << 4) + c;
                // When the top four bits fill up, they are folded back into the low bits and
                // cleared, which keeps hash from overflowing.
                if ((highBits = (hash & 0xF0000000)) != 0)
                {
                    hash ^= highBits >> 24;
                    hash ^= highBits;
                }
            }
            uint maxStepSource = 65167;
            // The id always falls in 368..65534, since the remainder is 0..65166 and 65535 - 65167
            // adds 368.
            ushort hashId = (ushort)(hash % maxStepSource + (65535 - maxStepSource));
            return hashId;
        }
    }
}
