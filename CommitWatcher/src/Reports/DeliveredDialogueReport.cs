/*
 * Copies every non-deleted file of the change whose depot path contains the key, and collects one
 * HTML table row per copy along with a count. When at least one file was copied, it wraps the rows
 * in a page with the change header and comment and mails it over SMTP to every given address. Any
 * exception is logged and ends the run, so files copied before it stay in place but no mail is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using NLog;
using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Copies the dialogue files a change delivers under a watched depot path into the dialogue
    /// delivery folder, keeping their path below the watched one, and mails the list. The files are
    /// fetched by the GrabP4 application, run as "print -q -o target file#revision".
    /// </summary>
    public class DeliveredDialogueReport
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Settings settings;

        public DeliveredDialogueReport(Settings settings, IAssetManager assetManager)
        {
            this.settings = settings;
        }

        public void Run(Data.P4ChangeList.ChangeList changeList, List<MailAddress> mailAddresses, string depotPathKey)
        {
            logger.Info("Running delivered dialogue report on change " + changeList.ChangeListNumber);

            try
            {
                var rows = new StringBuilder();
                // Counts the copied files; it decides whether a mail goes out and is the number in
                // the subject.
                var delivered = 0;
                foreach (var file in changeList.Files)
                {
                    // The same case-insensitive substring match as the caller's; deleted files
                    // deliver nothing.
                    var keyIndex = file.File.ToUpper().IndexOf(depotPathKey.ToUpper(), StringComparison.Ordinal);
                    if (keyIndex < 0 || file.Operation.ToLower().Contains("delete"))
                        continue;

                    // For example, key "//depot/dialogue" and file "//depot/Dialogue/en/line.wav"
                    // give keyIndex 0, then "/en/line.wav", trimmed to "en/line.wav", which is
                    // written to DialogueDeliveryPath\en\line.wav.
                    var relativePath = file.File.Substring(keyIndex + depotPathKey.Length).TrimStart('/');
                    var targetPath = Path.Combine(settings.DialogueDeliveryPath, relativePath.Replace('/', Path.DirectorySeparatorChar));
                    // Creates any missing folders on the target path so the print command has a
                    // folder to write the file into.
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

                    // The "#revision" suffix fetches the revision recorded in the change, not the
                    // latest one.
                    Utils.RunCommand(settings.GrabP4ApplicationPath,
                        string.Format("print -q -o \"{0}\" \"{1}#{2}\"", targetPath, file.File, file.Revision), false);

                    rows.AppendLine("<tr>");
                    // Paths are HTML-encoded so characters such as & or < cannot break the table
                    // markup.
                    rows.AppendLine("<td>" + WebUtility.HtmlEncode(file.File) + "</td>");
                    rows.AppendLine("<td>" + file.Revision + "</td>");
                    rows.AppendLine("<td>" + WebUtility.HtmlEncode(targetPath) + "</td>");
                    rows.AppendLine("</tr>");
                    delivered++;
                }

                // A change with no matching, non-deleted files sends no mail.
                if (delivered == 0)
                    return;

                var sb = new StringBuilder();
                sb.AppendLine("<html>");
                sb.AppendLine("<body>");
                sb.AppendLine("<p><strong>" + WebUtility.HtmlEncode(changeList.Header) + "</strong></p>");
                sb.AppendLine("<p><i>" + WebUtility.HtmlEncode(changeList.Comment) + "</i></p>");
                sb.AppendLine("<p>Delivered dialogue:</p>");
                sb.AppendLine("<table>");
                sb.AppendLine("<tr><th>File</th><th>Revision</th><th>Delivered To</th></tr>");
                // The collected rows go after the header row and inside the table.
                sb.Append(rows);
                sb.AppendLine("</table>");
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                var message = new MailMessage
                {
                    From = settings.From,
                    Subject = string.Format("[{0}] {1} dialogue file(s) delivered in change {2}", settings.Project, delivered, changeList.ChangeListNumber),
                    IsBodyHtml = true,
                    Body = sb.ToString()
                };
                // Every address goes on the To line, so all recipients receive one shared message.
                foreach (var mailAddress in mailAddresses)
                {
                    message.To.Add(mailAddress);
                }

                using (var client = new SmtpClient(settings.SmtpHost))
                {
                    client.Send(message);
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
            }
        }
    }
}
