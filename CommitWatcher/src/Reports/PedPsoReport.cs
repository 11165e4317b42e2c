/*
 * Emails an HTML summary of which ped pso files in a submitted changelist had a pedXml_audioID
 * line changed or were newly added. Run walks the changelist once. For each edited file it asks
 * Perforce for fstat records of the submitted and previous revisions, and only when their digests
 * differ does it start a p4 diff2 process and scan its output. Each file ends up with at most one
 * message in a dictionary keyed by depot path. Once the loop is done, that dictionary becomes a
 * single mail sent through the configured SMTP host.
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
using CommitWatcher.Data;
using NLog;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Emails a report of ped pso files whose pedXml_audioID lines changed, and of files newly
    /// added.
    /// </summary>
    public class PedPsoReport
    {
        private readonly IAssetManager assetManager;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Settings settings;

        /// <summary>
        /// Only stores the settings and asset manager. Nothing is contacted until Run is called.
        /// </summary>
        public PedPsoReport(Settings settings, IAssetManager assetManager)
        {
            this.assetManager = assetManager;
            this.settings = settings;
        }

        /// <summary>
        /// Does everything synchronously: Perforce requests, one external p4 process per changed
        /// file, and the mail send all happen on the calling thread.
        /// </summary>
        public void Run(P4ChangeList.ChangeListFile[] clFiles, IList<MailAddress> mailAddresses)
        {
            if (clFiles.Length == 0)
                return;
            logger.Info("Running ped pso report");
            // Keys are depot paths from the changelist, and values are the one-line message shown
            // for that file.
            Dictionary<string, string> diffResult = new Dictionary<string, string>();

            //iterate through all files of the changelist
            foreach (P4ChangeList.ChangeListFile clFile in clFiles)
            {
                // Revision 1 has nothing to diff against, so the file is reported as added. Add
                // throws if a path appears twice in clFiles.
                if (clFile.Revision > 1)
                {
                    //get fstats on the two files
                    List<string> args = new List<string>();
                    args.Add("-Ol");
                    // The -Ol flag makes fstat report the file digest, which the comparison below
                    // reads from the first record.
                    args.Add($"{clFile.File}#{clFile.Revision.ToString()}");
                    P4RunCmdRequest requestHead = new P4RunCmdRequest("fstat", args);

                    assetManager.RequestHandler.ActionRequest(requestHead);
                    // The list is reused for the second request only after the first has been
                    // actioned. If the request keeps the list rather than copying it, its
                    // arguments would be changed by this Clear.
                    args.Clear();

                    args.Add("-Ol");
                    args.Add($"{clFile.File}#{(clFile.Revision - 1).ToString()}");
                    P4RunCmdRequest requestBaseLine = new P4RunCmdRequest("fstat", args);

                    assetManager.RequestHandler.ActionRequest(requestBaseLine);

                    // Both fstat calls must work and the file digests must differ. An edit that
                    // keeps the content produces no report.
                    if (requestHead.Status != RequestStatus.Failed &&
                        requestBaseLine.Status != RequestStatus.Failed &&
                        requestHead.RecordSet.Records.Length > 0 &&
                        requestBaseLine.RecordSet.Records.Length > 0 &&
                        requestHead.RecordSet.Records[0].Fields["digest"] !=
                        requestBaseLine.RecordSet.Records[0].Fields["digest"])
                    {
                        //execute p4 diff2 to check what has changed
                        ProcessStartInfo p4DiffProcessInfo = new ProcessStartInfo("p4");
                        p4DiffProcessInfo.RedirectStandardOutput = true;
                        // Redirecting standard output requires UseShellExecute to be false.
                        // Standard error is not redirected.
                        p4DiffProcessInfo.UseShellExecute = false;
                        p4DiffProcessInfo.CreateNoWindow = true;
                        p4DiffProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;

                        string escapedFile = clFile.File.Replace("\"", "\\\"");
                        p4DiffProcessInfo.Arguments =
                            $"diff2 \"{escapedFile}#{clFile.Revision.ToString()}\" \"{escapedFile}#{(clFile.Revision - 1).ToString()}\"";
                        Process p4Diff = new Process();
                        p4Diff.StartInfo = p4DiffProcessInfo;
                        p4Diff.Start();

                        // Output is read to the end before WaitForExit, which avoids blocking when
                        // the pipe buffer fills.
                        string output = p4Diff.StandardOutput.ReadToEnd();
                        // The exit code is not read. If diff2 fails, its output holds no matching
                        // line, and the file is left out of the report.
                        p4Diff.WaitForExit();
                        p4Diff.Dispose();
                        // Splits only on CRLF. With bare LF line endings the whole output becomes
                        // one element, and its first character is dropped as if it were a marker.
                        string[] lines = Regex.Split(output, "\r\n");

                        foreach (string line in lines)
                        {
                            // Any line containing pedXml_audioID2 also contains pedXml_audioID, so
                            // the first test alone decides the match.
                            if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(line, "pedXml_audioID",
                                    CompareOptions.IgnoreCase) >= 0 ||
                                CultureInfo.InvariantCulture.CompareInfo.IndexOf(line, "pedXml_audioID2",
                                    CompareOptions.IgnoreCase) >= 0)
                            {
                                // Only the first matching diff line per file is kept. Substring(1)
                                // drops the diff marker character, and an empty line would throw.
                                if (!diffResult.ContainsKey(clFile.File))
                                    diffResult.Add(clFile.File,
                                        "Value of a pedXml_audioID entry changed. " + line.Substring(1).Trim());
                            }
                        }
                    }
                }
                else
                {
                    // Revision 0 or lower also lands here, since the test above is Revision > 1.
                    diffResult.Add(clFile.File, "File has been added to perforce.");
                }
            }

            // An empty dictionary sends no mail. This covers changelists where every edit kept its
            // digest or touched no pedXml_audioID line.
            if (diffResult.Count() != 0)
            {
                //Send mail
                try
                {
                    StringBuilder stringBuilder = new StringBuilder();

                    MailMessage message = new MailMessage
                    {
                        From = settings.From,
                        Subject = string.Format("Ped Pso changes"),
                        IsBodyHtml = true
                    };

                    // If no recipients are given, SmtpClient.Send throws for lack of a recipient,
                    // and the catch below only logs it.
                    foreach (MailAddress mailAddress in mailAddresses)
                    {
                        message.To.Add(mailAddress);
                    }
                    
                    // The stylesheet is copied unchanged into the head of the HTML body. It only
                    // affects how the mail client renders the text.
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
                    // A fixed heading. The file list follows directly after it.
                    stringBuilder.AppendLine("The following ped pso files have changed:");
                    stringBuilder.AppendLine("</p>");

                    // Entries are written without line breaks or paragraphs, so all files run
                    // together in one block of the mail.
                    foreach (KeyValuePair<string, string> change in diffResult)
                        stringBuilder.AppendLine(WebUtility.HtmlEncode(change.Key) + ": " + WebUtility.HtmlEncode(change.Value));

                    stringBuilder.AppendLine("</body>");
                    stringBuilder.AppendLine("</html>");

                    message.Body = stringBuilder.ToString();

                    // The client is disposed after a single send. A new connection is made for
                    // every report.
                    using (SmtpClient smtp = new SmtpClient(settings.SmtpHost))
                    {
                        smtp.Send(message);
                    }
                }
                catch(Exception e)
                {
                    // Logs the full exception with stack trace. The report for this changelist is
                    // not retried.
                    logger.Error(e.ToString());
                }
            }
        }
    }
}
