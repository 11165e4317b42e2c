using System.Collections.Generic;
using System.Linq;

namespace DstarRecordedCheckboxAutomation.Templates
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class WarningsAndErrors : WarningsAndErrorsBase
    {
        public Dictionary<string, DstarRecordedUpdater.DialogueFileToWavFailedMatch> WavsWithoutMatch;

        public List<string> DIALOGUE_MATCHED_LINE_PROJECTION_MISSING
        {
            get
            {
                return WavsWithoutMatch
                    .Where(line => line.Value.Equals(DstarRecordedUpdater.DialogueFileToWavFailedMatch.DIALOGUE_MATCHED_LINE_PROJECTION_MISSING))
                    .Select(linesMatched => linesMatched.Key)
                    .ToList();
            }
        }

        public List<string> DIALOGUE_NOT_MATCHED_LINE_PROJECTION_MISSING
        {
            get
            {
                return WavsWithoutMatch
                    .Where(line => line.Value.Equals(DstarRecordedUpdater.DialogueFileToWavFailedMatch.DIALOGUE_NOT_MATCHED_LINE_PROJECTION_MISSING))
                    .Select(linesMatched => linesMatched.Key)
                    .ToList();
            }
        }

        public List<string> DIALOGUE_NOT_MATCHED_LINE_PROJECTION_FOUND
        {
            get
            {
                return WavsWithoutMatch
                    .Where(line => line.Value.Equals(DstarRecordedUpdater.DialogueFileToWavFailedMatch.DIALOGUE_NOT_MATCHED_LINE_PROJECTION_FOUND))
                    .Select(linesMatched => linesMatched.Key)
                    .ToList();
            }
        }

        public virtual string TransformText()
        {
            Write("\r\n<div style=\"font-size:13px; font-family:Arial;\">\r\n\t<h2>Failed wav to D* matches</h2><br>\r\n\t<p>Some wave files are missing a matching dialogue star file or a matching line projection within a d* file.</p>\r\n\t<p>The failed matches are listed in the table below.  If a line projection is found when there is no matching dialogue, that means the dialogue file exists but its name does not match the wave folder name.</p>\r\n\t<p>The recorded property will still be updated for these cases</p>\r\n\t<br>\r\n\t<style type= \"text/css\">\r\n\t\ttr.d0 td { background-color: #FF8C80; color: black; }\r\n\t\ttr.d1 td { background-color: #E37D71; color: black; }\r\n\t\ttr.d2 td { background-color: #FFF81F; color: black; }\r\n\t\ttr.d3 td { background-color: #EBE41A; color: black; }\r\n\t</style>\r\n\t<table>\r\n\t<tbody>\r\n\t\t");

            List<string> notMatchedMissing = DIALOGUE_NOT_MATCHED_LINE_PROJECTION_MISSING;
            if (notMatchedMissing.Count > 0)
            {
                Write("\t\t\r\n\t\t<tr>\r\n\t\t<td><h4>Projection Missing (Dialogue Wave Folder Not Found)</h4></td>\r\n\t\t</tr>\r\n\t\t");
                WriteRows(notMatchedMissing, "d0", "d1");
            }
            Write("\t\t\t\t\r\n\t\t");

            List<string> matchedMissing = DIALOGUE_MATCHED_LINE_PROJECTION_MISSING;
            if (matchedMissing.Count > 0)
            {
                Write("\t\t<tr>\r\n\t\t<td><h4>Projection Missing (Dialogue Wave Folder Matched)</h4></td>\r\n\t\t</tr>\r\n\t\t");
                WriteRows(matchedMissing, "d0", "d1");
            }
            Write("\t\t");

            List<string> notMatchedFound = DIALOGUE_NOT_MATCHED_LINE_PROJECTION_FOUND;
            if (notMatchedFound.Count > 0)
            {
                Write("\t\t<tr>\r\n\t\t<td><h4>Dialogue Wave Folder Not Matched - (Projection Found) Warnings</h4></td>\r\n\t\t</tr>\r\n\t\t");
                WriteRows(notMatchedFound, "d2", "d3");
            }
            Write("\t\t</tbody>\r\n\t</table>\r\n</div>\r\n");
            return GenerationEnvironment.ToString();
        }

        private void WriteRows(List<string> waves, string alternateClass, string firstClass)
        {
            bool alternate = false;
            Write("\t\t");
            foreach (string wave in waves)
            {
                Write("\t\t\t<tr ");
                Write(string.Format("\t\t\t class=\"{0}\"> \r\n\t\t\t", alternate ? alternateClass : firstClass));
                Write("\t\t\t<td> ");
                Write(ToStringHelper.ToStringWithCulture(wave));
                Write("</td>\r\n\t\t\t</tr>\r\n\t\t\t");
                alternate = !alternate;
                Write("\t\t");
            }
            Write("\t\t");
        }
    }
}
