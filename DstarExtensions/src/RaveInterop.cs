/*
 * Links dialogue lines to audio waves in speech packs found at a folder location. Scripted packs
 * (SS_*.xml) and placeholder packs (PS_*.xml) are loaded once in the constructor. Lookups take a
 * line's AudioFilepath and append ".WAV". GetBank finds the bank named after a dialogue's Id
 * inside a SCRIPTED_SPEECH folder. GetLinesInRave uses that bank to check each line's wave and
 * voice tag, and IsAllInRave compares that count with the conversation's line count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoTra;
using LORVIVIO.Text.Model;

namespace DstarExtensions
{
    public class RaveInterop
    {
        private readonly PackList _scriptedSpeechPacks;
        private readonly PackList _placeholderSpeechPacks;

        public RaveInterop(string briraLiaLocation)
        {
            _scriptedSpeechPacks = Loader.GetPackList(briraLiaLocation, "SS_*.xml");
            _placeholderSpeechPacks = Loader.GetPackList(briraLiaLocation, "PS_*.xml");
        }

        //Returns the wave on the Rave machine for a given line of text.
        public IEnumerable<Wave> GetWaves(ILine line, bool includingPlaceHolder = false)
        {
            // Placeholder packs are appended after the scripted ones, so scripted waves come first
            // in the result.
            var packs = includingPlaceHolder ? _scriptedSpeechPacks.Concat(_placeholderSpeechPacks).ToList() : _scriptedSpeechPacks;
            return packs.Select(p => p).SelectMany(r => r.GetWaves(line.AudioFilepath + ".WAV"));
        }

        public Tuple<Bank, Pack> GetBank(Dialogue dialogue)
        {
            // Only scripted packs are searched, in list order; the first pack holding a matching
            // bank wins, and null means none matched.
            foreach (var pack in _scriptedSpeechPacks)
            {
                //find the bank folder for the character involved in this conversation...
                var bankFolder = pack.FirstOrDefault(p => p is BankFolder && (p as BankFolder).name.Equals("SCRIPTED_SPEECH", StringComparison.CurrentCultureIgnoreCase)) as BankFolder;
                if (bankFolder != null)
                {
                    //find the banks in this folder...
                    foreach (var bankElement in bankFolder)
                    {
                        if (bankElement is Bank && ((bankElement as Bank).name.Equals(dialogue.Id, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            return new Tuple<Bank, Pack>(bankElement as Bank, pack);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive substring test: wavFile "X:\AUDIO\abc_01.wav" matches a line whose
        /// AudioFilepath is "ABC_01". Returns the first conversation, in enumeration order, that
        /// has any matching line.
        /// </summary>
        public Conversation GetConversationContainingWaveFile(string wavFile, IEnumerable<Conversation> conversations)
        {
            foreach (var conversation in conversations)
            {
                foreach (var line in conversation.Lines)
                {
                    if (wavFile.ToUpper().Contains(line.AudioFilepath.ToUpper()))
                    {
                        return conversation;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetConversationContainingWaveFile, but returns the matching line.
        /// </summary>
        public ILine GetLineContainingWavfile(string wavFile, IEnumerable<Conversation> conversations )
        {
            foreach (var conversation in conversations)
            {
                foreach (var line in conversation.Lines)
                {
                    if (wavFile.ToUpper().Contains(line.AudioFilepath.ToUpper()))
                    {
                        return line;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A conversation with no lines gives 0 == 0 and so counts as all in Rave.
        /// </summary>
        public bool IsAllInRave(Conversation conversation)
        {
            return GetLinesInRave(conversation).Count() == conversation.Lines.Count;
        }

        /// <summary>
        /// Iterator, so GetBank runs each time the result is enumerated; an empty result means no
        /// bank was found.
        /// </summary>
        public IEnumerable<ILine> GetLinesInRave(Conversation conversation)
        {
            var bankPackTuple = GetBank(conversation.Dialogue);
            if (bankPackTuple?.Item1 != null)
            {
                if (bankPackTuple.Item2 == null)
                {
                    yield break;
                }

                foreach (var line in conversation.Lines)
                {
                    var wave = bankPackTuple.Item1.GetWave(line.AudioFilepath + ".WAV");

                    // A line counts only if its wave is found and that wave's voice tag, read
                    // against the pack, equals the line's character name, ignoring case.
                    if (wave?.GetTagValue<PackElement>("voice", bankPackTuple.Item2) != null && wave.GetTagValue<PackElement>("voice", bankPackTuple.Item2).Equals(line.GetCharacterName(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        yield return line;
                    }
                }
            }
        }
    }
}
