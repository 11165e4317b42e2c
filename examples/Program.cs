/*
 * Picks a branch by the first command-line argument and hands the remaining arguments to library
 * code, writing the results to the console and returning 0. A verb it does not know, or the wrong
 * number of arguments, prints the usage line to standard error and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using CutsceneImportAutomation;
using GalvoTra;
using Perforce.P4;
using Rave.SpeechWaves;
using Solvitra.AssetManager.P4API.ReconcileExtensions;
using WaveImportLib;

namespace Examples
{
    /// <summary>
    /// The README's example: runs one library part on the input given on the command line and
    /// prints what it returns.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the switch value is null, which no case label matches, so control
            // goes to default.
            switch (args.Length > 0 ? args[0] : null)
            {
                // The when guards send a known verb with the wrong argument count to default as
                // well.
                case "wavename" when args.Length == 3:
                    // The keyword becomes the whole suffix list of this static before the four
                    // calls run, and it stays set afterwards.
                    WaveNameEditHelper.WaveNameSuffixesToRemoveFromBankNames = new[] { args[2] };
                    Console.WriteLine(WaveNameEditHelper.AddKeyWordToName(args[1], args[2]));
                    Console.WriteLine(WaveNameEditHelper.RemoveKeyWordFromName(args[1], args[2]));
                    Console.WriteLine(WaveNameEditHelper.RemoveWaveNameSuffixesFromName(args[1]));
                    Console.WriteLine(WaveNameEditHelper.AddOnlyKeyWordToChannel(args[1]));
                    return 0;

                case "speech" when args.Length == 2:
                    Pack pack = Loader.GetPack(args[1]);
                    var waves = new Dictionary<string, SpeechWave>();
                    // The call fills the empty dictionary passed in, and the loop prints whatever
                    // entries it holds afterwards.
                    SpeechWavesHelper.PopulateSpeechFromPack(pack, waves, pack.name);
                    foreach (var wave in waves)
                    {
                        Console.WriteLine(wave.Key + ": " + wave.Value.VoiceName + ", " + wave.Value.WaveName + ", " + wave.Value.Bank + ", " + wave.Value.Pack);
                    }
                    return 0;

                case "reconcile" when args.Length == 4:
                    var client = new Client { Name = args[2] };
                    var connection = new Connection(new Server(new ServerAddress(args[1]))) { UserName = args[3], Client = client };
                    // The null-coalescing fallback lets the loop run over an empty list, printing
                    // nothing, when the reconcile call returns null.
                    foreach (FileSpec file in client.ReconcileFiles(connection, new ReconcileCmdOptions(ReconcileCmdFlags.None, -1)) ?? new List<FileSpec>())
                    {
                        Console.WriteLine(file.DepotPath.Path + " " + file.LocalPath.Path);
                    }
                    return 0;

                case "pending" when args.Length == 4:
                    Pack pendingPack = Loader.GetPack(args[1]);
                    // The starting document has a PendingWaves root holding one Pack element named
                    // after the loaded pack. It is passed by ref, so the document printed is
                    // whatever the updater leaves in the variable.
                    var pendingWaves = new XDocument(new XElement("PendingWaves", new XElement("Pack", new XAttribute("name", pendingPack.name))));
                    PendingWavesUpdater.UpdatePendingWave(ref pendingWaves, pendingPack, args[2], args[3]);
                    Console.WriteLine(pendingWaves);
                    return 0;

                default:
                    Console.Error.WriteLine("Usage: Examples.exe wavename NAME KEYWORD | speech PACKFILE | reconcile PORT CLIENT USER | pending PACKFILE BANK WAVE");
                    return 1;
            }
        }
    }
}
