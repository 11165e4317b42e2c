/*
 * Extension methods that turn a line's coded fields into readable names through the line's own
 * Configurations, and that filter lines by those names. Each filter flattens the lines of all
 * conversations with SelectMany. It keeps lines whose name equals the argument, ignoring case
 * under the current culture. The filters are deferred, so names are looked up only when the result
 * is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Text.Model;

namespace DstarExtensions
{
    public static class Extensions
    {
        /// <summary>
        /// Resolves the name through the Configurations attached to the line itself, so lines from
        /// different dialogues can map the same id differently.
        /// </summary>
        public static string GetCharacterName(this ILine line)
        {
            return line.Configurations.GetCharacterName(line.CharacterId);
        }
        public static string GetSpecialName(this ILine line)
        {
            return line.Configurations.GetSpecialName(line.Special);
        }
        public static string GetAudabilityName(this ILine line)
        {
            return line.Configurations.GetAudibilityName(line.Audibility);
        }
        public static string GetAudioTypeName(this ILine line)
        {
            return line.Configurations.GetAudioTypeName(line.AudioType);
        }

        public static IEnumerable<ILine> GetLinesWithSpecial(this IEnumerable<Conversation> conversations, string specialType)
        {
            return conversations.SelectMany(conversation => conversation.Lines.Where(line => GetSpecialName(line).Equals(specialType, StringComparison.CurrentCultureIgnoreCase)));
        }

        public static IEnumerable<ILine> GetLinesWithAudability(this IEnumerable<Conversation> conversations, string audability)
        {
            return conversations.SelectMany(conversation => conversation.Lines.Where(line => GetAudabilityName(line).Equals(audability, StringComparison.CurrentCultureIgnoreCase)));
        }

        public static IEnumerable<ILine> GetLinesWithAudType(this IEnumerable<Conversation> conversations, string audType)
        {
            return conversations.SelectMany(conversation => conversation.Lines.Where(line => GetAudioTypeName(line).Equals(audType, StringComparison.CurrentCultureIgnoreCase)));
        }

        /// <summary>
        /// Matches on the line's character name, so voice here means that character name.
        /// </summary>
        public static IEnumerable<ILine> GetLinesWithRaveVoice(this IEnumerable<Conversation> conversations, string voice)
        {
            return conversations.SelectMany(conversation => conversation.Lines.Where(line => GetCharacterName(line).Equals(voice, StringComparison.CurrentCultureIgnoreCase)));
        }
    }
}
