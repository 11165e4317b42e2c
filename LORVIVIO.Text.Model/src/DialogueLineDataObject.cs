/*
 * Copies a dialogue line's identifying and display details into a flat object of settable
 * properties. All values are read once in the constructor, from the line, its conversation and its
 * configurations.
 */
using System.Linq;

namespace LORVIVIO.Text.Model
{
    public class DialogueLineDataObject
    {
        public DialogueLineDataObject(ILine dialogueLine)
        {
            SubtitleId = dialogueLine.Conversation.Dialogue.SubtitleId;
            ConversationRoot = dialogueLine.Conversation.Root;
            // The index comes from the conversation's own lookup rather than from the line itself.
            LineIndex = dialogueLine.Conversation.GetLineIndex(dialogueLine);
            AudioFilename = dialogueLine.AudioFilepath;
            // Takes the first character whose Id matches the line's CharacterId. When none
            // matches, Charactername is null rather than an exception.
            Charactername = dialogueLine.Configurations.Characters.FirstOrDefault(c => c.Id == dialogueLine.CharacterId)?.Name;
            Recorded = dialogueLine.Recorded;
            PlaceholderConversation = dialogueLine.Conversation.IsPlaceholder;
            Dialogue = dialogueLine.Dialogue;
        }

        public static readonly string DialogueLineDataFormat = "RsDialogueLineDataFormat";

        public string SubtitleId { get; set; }

        public string ConversationRoot { get; set; }

        public int LineIndex { get; set; }

        public string AudioFilename { get; set; }

        public string Charactername { get; set; }

        public bool Recorded { get; set; }

        public bool PlaceholderConversation { get; set; }

        public string Dialogue { get; set; }
    }
}
