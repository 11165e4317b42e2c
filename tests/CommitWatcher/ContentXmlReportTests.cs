/*
 * Runs ContentXmlReport end to end. Three content.xml files are submitted twice, and the mail for
 * the second change is checked: it lists the audio lines that changed and the files that are new,
 * and it leaves out files whose changes touch no audio lines.
 */
using Xunit;

namespace Tests.CommitWatcher
{
    /// <summary>
    /// ContentXmlReport through the program: the audio lines (AUDIO_ file types, %PLATFORM%/audio/
    /// paths) that changed in each content.xml of a change, and the content files newly added,
    /// mailed as HTML.
    /// </summary>
    public class ContentXmlReportTests
    {
        /// <summary>
        /// Builds a content.xml with a single Item, so every diff line comes from the filename or
        /// fileType element.
        /// </summary>
        private static string Content(string fileName, string fileType)
        {
            return "<CDataFileMgr__ContentsOfDataFileXml>\n  <Item>\n    <filename>" + fileName + "</filename>\n    <fileType>" + fileType + "</fileType>\n  </Item>\n</CDataFileMgr__ContentsOfDataFileXml>\n";
        }

        [Fact]
        public void ChangedAudioLinesAndAddedFilesAreMailedOtherChangesAreNot()
        {
            using (var host = new CommitWatcherHost())
            {
                // The watch pattern ends in content\.xml$, so only these files reach the report.
                host.UseSettings("<Watch><To>content@localhost</To><DepotPath>content\\.xml$</DepotPath><Report>ContentXmlReport</Report></Watch>");
                host.Submit("Content",
                    "game/dlc1/content.xml", Content("dlc:/data/x.meta", "AUDIO_GAMEDATA"),
                    "game/dlc3/content.xml", Content("dlc:/data/y.meta", "DLC_ITEM"));
                // dlc1 moves from a data file to an audio wavepack, dlc2 is new, and in dlc3 only
                // a DLC_ITEM filename changes.
                var change = host.Submit("Content again",
                    "game/dlc1/content.xml", Content("dlc:/%PLATFORM%/audio/sfx/new.awc", "AUDIO_WAVEPACK"),
                    "game/dlc2/content.xml", Content("dlc:/data/z.meta", "AUDIO_GAMEDATA"),
                    "game/dlc3/content.xml", Content("dlc:/data/longer_name.meta", "DLC_ITEM"));
                host.StartProgram();

                host.RunChange(change);

                var mail = host.Mail.Next(60);
                Assert.NotNull(mail);
                Assert.Contains("To: content@localhost", mail);
                Assert.Contains("Subject: content.xml changes", mail);
                // The new revision's lines are marked with < and the old one's with >, all
                // HTML-escaped. The old filename dlc:/data/x.meta has neither an AUDIO_ type nor a
                // %PLATFORM%/audio/ path, so it is left out.
                Assert.Contains("<p>\n//depot/game/dlc1/content.xml: <br>\n" +
                    "&lt;     &lt;filename&gt;dlc:/%PLATFORM%/audio/sfx/new.awc&lt;/filename&gt;<br>\n" +
                    "&lt;     &lt;fileType&gt;AUDIO_WAVEPACK&lt;/fileType&gt;<br>\n" +
                    "&gt;     &lt;fileType&gt;AUDIO_GAMEDATA&lt;/fileType&gt;<br>\n</p>", mail);
                // A new file is reported only as added, and its lines are not listed.
                Assert.Contains("//depot/game/dlc2/content.xml: <br>\nFile has been added to perforce.<br>", mail);
                // dlc3 changed only lines without audio, so it must not appear anywhere in the
                // mail.
                Assert.DoesNotContain("dlc3", mail);
            }
        }
    }
}
