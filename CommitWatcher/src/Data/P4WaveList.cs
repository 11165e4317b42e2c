/*
 * Parses the text output of a p4 files command into a case-insensitive dictionary of .wav and .mid
 * assets, keyed by their path below the asset root. It skips a line that is blank, has no '#',
 * does not give six space-separated tokens from the '#' on, or lies outside the root. Each skipped
 * line except a blank one prints an error. Non-wave files are dropped silently. Find looks up one
 * asset, and GetAssetNames returns the names whose action is not a delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommitWatcher.Enums;

namespace CommitWatcher.Data
{
    public class P4WaveList
    {
        private readonly Dictionary<string, P4Wave> waveList;

        public P4WaveList(string fileList, string assetRootDepotPath)
        {
            waveList = new Dictionary<string, P4Wave>(StringComparer.OrdinalIgnoreCase);

            string[] lines = fileList.Split(new[] { '\n' });

            foreach (string line in lines)
            {
                string trimmedLine = line.Trim();

                if (trimmedLine.Length == 0)
                {
                    continue;
                }

                // The first '#' starts the revision, so the depot path is everything before it.
                int revisionStart = trimmedLine.IndexOf('#');
                if (revisionStart == -1)
                {
                    Console.Error.WriteLine("Unexpected output from p4: '{0}' (missing #)", trimmedLine);
                    continue;
                }

                // take everything past the revision start
                string depotName = trimmedLine.Substring(0, revisionStart);
                // For '//depot/project/assets/audio/waves/station_0.wav#3 - edit change 1234567
                // (binary)' this holds '#3 - edit change 1234567 (binary)', which splits into six
                // tokens. The fbx line has an extra filetype token, giving seven, so it is
                // rejected.
                string beginning = trimmedLine.Substring(revisionStart);

                // split on whitespace
                string[] tokens = beginning.Split(new[] { ' ' });

                // example output (2 lines, only first line contains wave):
                // //depot/project/assets/audio/waves/station_0.wav#3 - edit change 1234567 (binary)
                // //depot/project/assets/levels/art/interior/interior.fbx#7 - edit change 1234501 binary+Sw6D2 (fbx)

                if (tokens.Length != 6)
                {
                    Console.Error.WriteLine("Unexpected output from p4: '{0}' (expected 6 tokens from '{1}'", trimmedLine, beginning);
                    continue;
                }

                if (!depotName.StartsWith(assetRootDepotPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    Console.Error.WriteLine("Unexpected output from p4: '{0}' (expected depot path to start with '{1}')", trimmedLine, assetRootDepotPath);
                    continue;
                }

                if (!IsWaveAsset(depotName))
                {
                    continue;
                }

                // Strips the root prefix, e.g. root '//depot/project/assets/audio/' and
                // '//depot/project/assets/audio/waves/station_0.wav' give 'waves/station_0.wav'.
                string assetName = depotName.Substring(assetRootDepotPath.Length);

                // Token 2 is the action, such as 'edit' or 'move/delete'. The slash becomes '_' so
                // it can match a member name like Move_Delete. An action with no P4State member of
                // that name, in any case, makes Enum.Parse throw.
                string action = tokens[2].Replace('/', '_');

                P4State state = (P4State)Enum.Parse(typeof(P4State), action, true);

                // Add throws on a duplicate key, so two lines whose names differ only in case
                // would end the parse.
                waveList.Add(assetName, new P4Wave(depotName, assetName, state));
            }
        }

        public P4Wave Find(string assetName)
        {
            // Returns null instead of throwing when the asset is absent, and the match ignores
            // case.
            return waveList.ContainsKey(assetName) ? waveList[assetName] : null;
        }

        public HashSet<string> GetAssetNames()
        {
            var assetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (P4Wave p4Wave in waveList.Values)
            {
                // Delete and move/delete entries are left out, so a caller comparing this set with
                // a pack's waves does not count them as extras.
                if (p4Wave.State != P4State.Delete && p4Wave.State != P4State.Move_Delete)
                {
                    assetNames.Add(p4Wave.AssetName);
                }
            }

            return assetNames;
        }

        private static bool IsWaveAsset(string fileName)
        {
            // Matches by extension only and ignores case, so 'A.WAV' and 'b.mid' both count as
            // waves.
            var fileTypes = new [] { ".wav", ".mid" };
            return fileTypes.Any(s => fileName.EndsWith(s, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
