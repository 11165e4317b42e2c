/*
 * For each file in a submitted changelist, this code collects the lines worth reporting and emails
 * them as one HTML page. Files at revision 1 or below get a fixed "added" note. For later
 * revisions, two fstat requests through the asset manager compare the new revision with the one
 * before it. Only when those differ does an external p4 diff2 process run, and only its output
 * lines that mention an audio file type or an audio platform path are kept. Results gather in a
 * dictionary keyed by depot path; if it is non-empty, one message goes to every given address over
 * SMTP, and build or send errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using NLog;
using CommitWatcher.Data;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;

namespace CommitWatcher.Reports
{
    public class ContentXmlReport
    {
        private readonly IAssetManager assetManager;
        private readonly Settings settings;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ContentXmlReport(Settings settings, IAssetManager assetManager)
        {
            this.assetManager = assetManager;
            this.settings = settings;
        }

        /// <summary>
        /// An empty array returns before anything is logged or mailed. The method returns nothing;
        /// its only output is the email or a logged error.
        /// </summary>
        public void Run(P4ChangeList.ChangeListFile[] clFiles, IList<MailAddress> mailAddresses)
        {
            if (clFiles.Length == 0)
                return;
            logger.Info("Running Content xml report");
            Dictionary<string, List<string>> diffResult = new Dictionary<string, List<string>>();

            //iterate through all files of the changelist
            foreach (P4ChangeList.ChangeListFile clFile in clFiles)
            {
                // Revision 0 or 1 counts as a new file and skips all Perforce calls.
                // Dictionary.Add throws if the same path appears twice in clFiles, because the key
                // is then already present.
                if (clFile.Revision <= 1)
                {
                    diffResult.Add(clFile.File, new List<string>());
                    diffResult[clFile.File].Add("File has been added to perforce.");
                }
                else
                {
                    //get fstats on the two files
                    List<string> args = new List<string>();
                    args.Add("-Ol");
                    // For revision 5 this argument is path#5, and the baseline request below uses
                    // path#4, so each file is compared with its direct predecessor.
                    args.Add($"{clFile.File}#{clFile.Revision.ToString()}");
                    P4RunCmdRequest requestHead = new P4RunCmdRequest("fstat", args);

                    assetManager.RequestHandler.ActionRequest(requestHead);
                    // The list is cleared only after ActionRequest has handled the head request,
                    // so that request has gone out with its own arguments before the list is
                    // refilled for the baseline.
                    args.Clear();

                    args.Add("-Ol");
                    args.Add($"{clFile.File}#{(clFile.Revision - 1).ToString()}");
                    P4RunCmdRequest requestBaseLine = new P4RunCmdRequest("fstat", args);

                    assetManager.RequestHandler.ActionRequest(requestBaseLine);

                    // The diff only runs when both fstat calls worked and the reported file digests
                    // differ. An edit that leaves the content unchanged is not reported. A failed
                    // fstat skips the file without logging.
                    if (requestHead.Status != RequestStatus.Failed && requestBaseLine.Status != RequestStatus.Failed &&
                        requestHead.RecordSet.Records.Length > 0 && requestBaseLine.RecordSet.Records.Length > 0 &&
                        requestHead.RecordSet.Records[0].Fields["digest"] !=
                        requestBaseLine.RecordSet.Records[0].Fields["digest"])
                    {
                        //execute p4 diff2 to check what has changed
                        ProcessStartInfo p4DiffProcessInfo = new ProcessStartInfo("p4");
                        p4DiffProcessInfo.RedirectStandardOutput = true;
                        p4DiffProcessInfo.UseShellExecute = false;
                        p4DiffProcessInfo.CreateNoWindow = true;
                        p4DiffProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        // Embedded double quotes are backslash-escaped because each path is
                        // wrapped in quotes on the command line below.
                        string escapedFile = clFile.File.Replace("\"", "\\\"");
                        // The newer revision is passed first and the older second, e.g. "file#5"
                        // "file#4", which sets the direction of the diff lines collected below.
                        p4DiffProcessInfo.Arguments =
                            $"diff2 \"{escapedFile}#{clFile.Revision.ToString()}\" \"{escapedFile}#{(clFile.Revision - 1).ToString()}\"";
                        Process p4Diff = new Process();
                        p4Diff.StartInfo = p4DiffProcessInfo;
                        p4Diff.Start();

                        // Standard output is read to the end before WaitForExit is called; waiting
                        // first could stall once the child process fills its output pipe.
                        string output = p4Diff.StandardOutput.ReadToEnd();
                        p4Diff.WaitForExit();
                        p4Diff.Dispose();
                        // Only CRLF is used as a separator, so output with bare LF line ends stays
                        // one element and is matched as a single line.
                        string[] lines = Regex.Split(output, "\r\n");

                        foreach (string line in lines)
                        {
                            // HtmlEncode makes sure that tags are written out in the email and not interpreted
                            if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(line, "<fileType>AUDIO_", CompareOptions.IgnoreCase) >= 0 ||
                                CultureInfo.InvariantCulture.CompareInfo.IndexOf(line, "%PLATFORM%/audio/", CompareOptions.IgnoreCase) >= 0)
                            {
                                // An entry is created only when a line matches, so a file whose
                                // diff has no audio lines never appears in the mail. The check
                                // also avoids a duplicate-key throw when several lines match for
                                // the same file.
                                if (!diffResult.ContainsKey(clFile.File))
                                    diffResult.Add(clFile.File, new List<string>());

                                diffResult[clFile.File].Add(WebUtility.HtmlEncode(line));
                            }
                        }
                    }
                }
            }

            // This is the LINQ Count over the dictionary entries; no mail is built or sent when no
            // file produced a line.
            if (diffResult.Count() != 0)
            {
                // Errors while building or sending the message are caught below and only logged,
                // so a mail failure never reaches the caller.
                try
                {
                    StringBuilder stringBuilder = new StringBuilder();

                    MailMessage message = new MailMessage
                    {
                        From = settings.From,
                        Subject = string.Format("content.xml changes"),
                        IsBodyHtml = true
                    };
                    // Every address becomes a To recipient; nothing is added to Cc or Bcc.
                    foreach (MailAddress mailAddress in mailAddresses)
                        message.To.Add(mailAddress);

                    // Everything from here to the opening body paragraph is fixed markup and
                    // styles; only the per-file paragraphs below depend on the collected results.
                    stringBuilder.AppendLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">");
                    stringBuilder.AppendLine("<html>");
                    stringBuilder.AppendLine("<head>");
                    stringBuilder.AppendLine("<style type=\"text/css\">");
                    stringBuilder.AppendLine("<!--");
                    stringBuilder.AppendLine("body, table");
                    stringBuilder.AppendLine("{");
                    stringBuilder.AppendLine("font: 11px/24px Verdana, Arial, Helvetica, sans-serif;");
                    stringBuilder.AppendLine("}");
                    stringBuilder.AppendLine("div.indented");
                    stringBuilder.AppendLine("{");
                    stringBuilder.AppendLine("padding-left: 50pt;");
                    stringBuilder.AppendLine("padding-right: 50pt;");
                    stringBuilder.AppendLine("}");
                    stringBuilder.AppendLine("table");
                    stringBuilder.AppendLine("{");
                    stringBuilder.AppendLine("border-collapse: collapse;");
                    stringBuilder.AppendLine("margin: 8px 0px;");
                    stringBuilder.AppendLine("}");
                    stringBuilder.AppendLine("table td, table th");
                    stringBuilder.AppendLine("{");
                    stringBuilder.AppendLine("padding: 2px 15px;");
                    stringBuilder.AppendLine("}");
                    stringBuilder.AppendLine("table th");
                    stringBuilder.AppendLine("{");
                    stringBuilder.AppendLine("border-top: 1px solid #FB7A31;");
                    stringBuilder.AppendLine("border-bottom: 1px solid #FB7A31;");
                    stringBuilder.AppendLine("background: #FFC;");
                    stringBuilder.AppendLine("font-weight: bold;");
                    stringBuilder.AppendLine("}");
                    stringBuilder.AppendLine("table td");
                    stringBuilder.AppendLine("{");
                    stringBuilder.AppendLine("border-bottom: 1px solid #CCC;");
                    stringBuilder.AppendLine("padding: 0 0.5em;");
                    stringBuilder.AppendLine("}");
                    stringBuilder.AppendLine("-->");
                    stringBuilder.AppendLine("</style>");
                    stringBuilder.AppendLine("</head>");
                    stringBuilder.AppendLine("<body>");
                    stringBuilder.AppendLine("<p>");
                    stringBuilder.AppendLine("The following ped pso files have changed:");
                    stringBuilder.AppendLine("</p>");

                    foreach (KeyValuePair<string, List<string>> change in diffResult)
                    {
                        stringBuilder.AppendLine("<p>");
                        // The depot path is encoded here, while the diff lines were encoded when
                        // they were collected, so both show as plain text in the HTML body.
                        stringBuilder.AppendLine(WebUtility.HtmlEncode(change.Key) + ": <br>");
                        foreach (string diff in change.Value)
                        {
                            // Each stored line already holds encoded text, so it is appended as is
                            // with a line break.
                            stringBuilder.AppendLine(diff + "<br>");
                        }
                        stringBuilder.AppendLine("</p>");
                    }

                    stringBuilder.AppendLine("</body>");
                    stringBuilder.AppendLine("</html>");

                    message.Body = stringBuilder.ToString();

                    // The client is built from settings.SmtpHost and disposed right after this
                    // single send.
                    using (SmtpClient smtp = new SmtpClient(settings.SmtpHost))
                    {
                        smtp.Send(message);
                    }
                }
                catch (Exception e)
                {
                    // Only the exception text is logged, and the method then returns normally
                    // without retrying.
                    logger.Error(e.ToString());
                }
            }
        }
    }
}
