/*
 * String helpers that insert or remove a keyword or suffix in a wave file name while keeping its
 * channel tag (such as ".L") and ".WAV" extension at the end. Every public edit except
 * AddOnlyKeyWordToChannel first calls RemoveNameExtensions to split those off, changes the bare
 * name, then appends the channel tag and extension again. RemoveWaveNameSuffixesFromName reads the
 * shared WaveNameSuffixesToRemoveFromBankNames list, so that list must be set before it is called.
 */
using System;
using System.IO;
using System.Linq;

namespace CutsceneImportAutomation
{
    public static class WaveNameEditHelper
    {
        /// <summary>
        /// Must be non-null before RemoveWaveNameSuffixesFromName runs, because its foreach over a
        /// null array throws NullReferenceException.
        /// </summary>
        public static string[] WaveNameSuffixesToRemoveFromBankNames { get; set; }

        /// <summary>
        /// Each entry holds only its leading dot, so no entry is a suffix of another different
        /// entry, and at most one distinct tag can match the end of a name.
        /// </summary>
        public static readonly string[] Channels =
        {
                ".LEFT", ".RIGHT", ".L_MIX", ".R_MIX", ".CENTRE",".CENTER", ".PS",
                ".LF", ".FL", ".RF", ".FR", ".SL", ".SR", ".L", ".R", ".C", ".LF", ".RF", ".LS", ".RS", ".MONO",
                ".L_ONLY", ".R_ONLY",".C_ONLY", ".LFE", ".SUB"
        };

        public static string AddKeyWordToName(string name, string keyWord)
        {
            string channelExt = string.Empty;
            string waveExt = string.Empty;
            name = RemoveNameExtensions(out channelExt, out waveExt, name);

            // For example, "VO_01.L.WAV" with "_X" becomes "VO_01" + "_X" + ".L" + ".WAV", giving
            // "VO_01_X.L.WAV".
            name += keyWord;
            name += channelExt;
            name += waveExt;

            return name;
        }


        public static string RemoveKeyWordFromName(string name, string keyWord)
        {
            string channelExt = string.Empty;
            string waveExt = string.Empty;
            name = RemoveNameExtensions(out channelExt, out waveExt, name);

            // Only a keyword at the very end is removed; a match elsewhere in the name is left in
            // place.
            if(name.EndsWith(keyWord))
            {
                name = name.Substring(0, name.Length - keyWord.Length);
            }

            name += channelExt;
            name += waveExt;

            return name;
        }

        public static string AddWaveNameSuffixToName(string name, string suffixToAdd)
        {
            string channelExt = string.Empty;
            string waveExt = string.Empty;
            name = RemoveNameExtensions(out channelExt, out waveExt, name);
            // The suffix goes before a trailing edit marker, so "VO_EDITED" with "_V2" becomes
            // "VO_V2_EDITED". A name ending in "_MASTERED_ONLY" does not end in "_MASTERED", so
            // the order of these checks does not change the result.
            if (name.EndsWith("_EDITED"))
            {
                name = name.Replace("_EDITED", suffixToAdd + "_EDITED");
            }
            else if (name.EndsWith("_MASTERED"))
            {
                name = name.Replace("_MASTERED", suffixToAdd + "_MASTERED");
            }
            else if (name.EndsWith("_MASTERED_ONLY"))
            {
                name = name.Replace("_MASTERED_ONLY", suffixToAdd + "_MASTERED_ONLY");
            }
            else
            {
                name += suffixToAdd;
            }

            name += channelExt;
            name += waveExt;

            return name;
        }

        public static string RemoveWaveNameSuffixesFromName(string name)
        {
            string channelExt = string.Empty;
            string waveExt = string.Empty;
            name = RemoveNameExtensions(out channelExt, out waveExt, name);

            // Suffixes are tried in array order against the name as already trimmed, so several
            // listed suffixes can be removed one after another.
            foreach (string suffixToRemove in WaveNameSuffixesToRemoveFromBankNames)
            {
                if (name.EndsWith(suffixToRemove))
                {
                    name = name.Substring(0, name.Length - suffixToRemove.Length);
                }
                else if (name.EndsWith(suffixToRemove + "_EDITED"))
                {
                    name = name.Replace(suffixToRemove + "_EDITED", "_EDITED");
                }
                else if (name.EndsWith(suffixToRemove + "_MASTERED"))
                {
                    name = name.Replace(suffixToRemove + "_MASTERED", "_MASTERED");
                }
                else if (name.EndsWith(suffixToRemove + "_MASTERED_ONLY"))
                {
                    name = name.Replace(suffixToRemove + "_MASTERED_ONLY", "_MASTERED_ONLY");
                }
            }

            name += channelExt;
            name += waveExt;

            return name;
        }


        private static string RemoveNameExtensions(out string channelExt, out string waveExt, string name)
        {
            channelExt = string.Empty;
            waveExt = string.Empty;

            // The match is case-sensitive, so a lowercase ".wav" name is returned unchanged with
            // both outputs empty.
            if (name.Contains(".WAV"))
            {
                waveExt = ".WAV";
                // This also drops any directory part, so the rebuilt name holds only the file
                // name.
                name = Path.GetFileNameWithoutExtension(name);
                foreach (string chan in Channels)
                {
                    if (name.EndsWith(chan))
                    {
                        channelExt = chan;
                    }
                }
                // Only a matched channel is stripped, so a dotted base name keeps its last segment.
                name = name.Substring(0, name.Length - channelExt.Length);
            }

            return name;
        }



        public static string AddOnlyKeyWordToChannel(string wavePathAndName)
        {
            string waveName = Path.GetFileNameWithoutExtension(wavePathAndName);

            foreach (string chan in Channels)
            {
                // Only the file name is upper-cased for the test, and the loop stops at the first
                // tag that matches.
                if (waveName.ToUpper().EndsWith(chan))
                {
                    string replacement = chan + "_ONLY";
                    wavePathAndName = wavePathAndName.Replace(chan, replacement);
                    break;
                }
            }

            return wavePathAndName;
        }
    }
}
