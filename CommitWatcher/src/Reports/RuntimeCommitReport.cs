/*
 * Builds and emails an HTML report for a p4 changelist that touches runtime audio data, and keeps
 * per-platform wave bank sizes on disk between runs. Run writes the changelist header and comment,
 * then DescribeChangedFiles sorts the files into .AWC bank files and other non-edit files, chooses
 * the change type and appends up to three tables. The mail is sent only when that type is not
 * NONE. The group table reads a per-platform size file, merges the changelist's banks into it,
 * reports group totals and writes the file back, so each run's sizes become the next run's stored
 * data. If the size file is missing, it is first built from a p4 listing of the platform's sfx
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

using NLog;

using Solvitra.AssetManager.Interfaces;

namespace CommitWatcher.Reports
{
    /// <summary>
    /// Reports runtime data commits; settings and the asset manager are held by the base class and
    /// used by the size lookups below.
    /// </summary>
    public class RuntimeCommitReport : CommitReport
    {
        /// <summary>
        /// NONE marks a changelist with nothing to report, and getChangeTypeDescription throws for
        /// it, so callers must check for NONE before asking for a description.
        /// </summary>
        private enum RuntimeChangeType
        {
            WAVE_BUILD = 0,
            OTHER_DATA_CHANGES,
            NONE
        }

        public RuntimeCommitReport(Settings settings, IAssetManager assetManager)
            :
            base(settings, assetManager)
        {
        }

        /// <summary>
        /// Gives the subject-line wording for a change type; NONE reaches the default branch and
        /// throws, which Run avoids by checking first.
        /// </summary>
        private string getChangeTypeDescription(RuntimeChangeType type)
        {
            switch (type)
            {
                case RuntimeChangeType.WAVE_BUILD:
                    return "Wave build";

                case RuntimeChangeType.OTHER_DATA_CHANGES:
                    return "Runtime data changes";

                default:
                    throw new Exception("No description given for RuntimeChangeType " + type);
            }
        }

        /// <summary>
        /// Returns early with no recipients or no files; any exception raised while building the
        /// body, touching size files or sending is caught below and only logged.
        /// </summary>
        public override void Run(Data.P4ChangeList.ChangeList changeList, IList<MailAddress> mailAddresses)
        {
            //Quit if there's no one to send to
            if (!mailAddresses.Any() || !changeList.Files.Any())
            {
                return;
            }

            logger.Info("Running runtime commit report on " + changeList.ToString());

            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(CreateHtmlHeader());
                sb.AppendLine("<body>");

                sb.AppendLine("<p>");
                sb.AppendLine("<strong>" + WebUtility.HtmlEncode(changeList.Header) + "</strong>");
                sb.AppendLine("</p>");

                sb.AppendLine("<p><i>");
                sb.AppendLine(WebUtility.HtmlEncode(changeList.Comment));
                sb.AppendLine("</i></p>");


                // The tables are appended to sb before the mail decision is made, so a NONE result
                // simply discards the built body.
                RuntimeChangeType changeType = DescribeChangedFiles(changeList, sb);

                if (changeType != RuntimeChangeType.NONE)
                {
                    // The closing tags are written only on the send path, since the body is not
                    // used otherwise.
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");
                    MailMessage message = new MailMessage
                    {
                        From = settings.From,
                        Subject = "[" + settings.Project + "] " + getChangeTypeDescription(changeType) + " commited by " + GetUserName(changeList),
                        IsBodyHtml = true,
                    };
                    foreach (MailAddress mailAddress in mailAddresses)
                    {
                        message.To.Add(mailAddress);
                    }
                    message.Body = sb.ToString();

                    //create the smtp client based on settings.ini
                    using (SmtpClient client = new SmtpClient(settings.SmtpHost))
                    {
                        client.Send(message);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Describes the files changed in the given changelist
        /// </summary>
        /// <param name="changeList"></param>
        /// <param name="sb"></param>
        private RuntimeChangeType DescribeChangedFiles(Data.P4ChangeList.ChangeList changeList, StringBuilder sb)
        {
            // Stays NONE when every file is a non-AWC edit or has "PendingWaves" in its path, and
            // in that case no mail is sent.
            RuntimeChangeType changeType = RuntimeChangeType.NONE;

            List<Data.P4ChangeList.ChangeListFile> bankChanges = new List<Data.P4ChangeList.ChangeListFile>();
            List<Data.P4ChangeList.ChangeListFile> otherChanges = new List<Data.P4ChangeList.ChangeListFile>();
            foreach (Data.P4ChangeList.ChangeListFile file in changeList.Files)
            {
                // The extension check ignores case, so "Bank.awc" counts, and AWC files go to the
                // bank list whatever their operation, deletes included.
                if (Path.GetExtension(file.File).Equals(".AWC", StringComparison.OrdinalIgnoreCase))
                {
                    bankChanges.Add(file);
                }
                else if (!file.Operation.Equals("edit", StringComparison.OrdinalIgnoreCase) && !file.File.Contains("PendingWaves"))
                {
                    otherChanges.Add(file);
                }
            }

            // A wave build takes precedence: a changelist with both banks and other files is
            // reported as WAVE_BUILD.
            if (bankChanges.Any())
            {
                changeType = RuntimeChangeType.WAVE_BUILD;
            }
            else if (otherChanges.Any())
            {
                changeType = RuntimeChangeType.OTHER_DATA_CHANGES;
            }

            // The tables appear in this order: files, groups, banks; each method returns at once
            // on an empty list, so calling all three is harmless.
            DescribeFileActions(otherChanges, sb);
            DescribeWaveBankGroups(bankChanges, sb);
            DescribeWaveBanks(bankChanges, sb);
            
            return changeType;
        }

        private void DescribeFileActions(IList<Data.P4ChangeList.ChangeListFile> files, StringBuilder sb)
        {
            if (!files.Any())
            {
                return;
            }

            sb.AppendLine("<p>Files:</p>");
            sb.AppendLine("<div class=\"indented\">");
            sb.AppendLine("<table>");
            sb.AppendLine("<tr>");
            sb.AppendLine("<th>File Name</th>");
            sb.AppendLine("<th>Action</th>");
            sb.AppendLine("</tr>");

            foreach (Data.P4ChangeList.ChangeListFile file in files)
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("<td>" + Utils.MakePrettyFileName(file.File) + "</td>");
                sb.AppendLine("<td>" + GetActionFromOperation(file.Operation) + "</td>");

                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
        }

        /// <summary>
        /// Compares lower-cased, so "ADD" gives "Added"; any other operation, such as "move/add",
        /// yields an empty cell.
        /// </summary>
        private static string GetActionFromOperation(string operation)
        {
            switch (operation.ToLower())
            {
                case "edit":
                    return "Modified";
                case "add":
                    return "Added";
                case "delete":
                    return "Deleted";
            }

            return "";
        }

        /// <summary>
        /// Groups the changed banks by platform, then for each platform loads the stored sizes,
        /// merges in the changelist banks, renders the group table and saves the merged list back.
        /// </summary>
        private void DescribeWaveBankGroups(IList<Data.P4ChangeList.ChangeListFile> files, StringBuilder sb)
        {
            if (!files.Any())
            {
                return;
            }

            //Make a grouped list of platform and banks
            Dictionary<string, IList<Data.BankDetails>> bankPlatformLists = new Dictionary<string, IList<Data.BankDetails>>();
            foreach (Data.P4ChangeList.ChangeListFile file in files)
            {
                // Upper-casing makes "ps4" and "PS4" share one key, and the same upper-cased text
                // is substituted into the size file path.
                string platform = Utils.GetPlatfromFromFile(file, settings).ToUpper();

                if (!bankPlatformLists.ContainsKey(platform))
                {
                    // The platform key is created even if no bank below has a pack name, so that
                    // platform's table is still rendered from the stored data alone.
                    bankPlatformLists[platform] = new List<Data.BankDetails>();
                }

                string bankName = Path.GetFileNameWithoutExtension(file.File);
                string packName = Utils.GetPackNameFromAwcPath(file.File);

                // Banks with no pack name are not tracked in the size file.
                if (!string.IsNullOrEmpty(packName))
                {
                    Data.BankDetails details = new Data.BankDetails
                    {
                        Name = bankName,
                        FilePath = file.File,
                        Platform = platform,
                        PackName = packName
                    };
                    bankPlatformLists[platform].Add(details);
                }
            }

            //For each platform, compare all changelist banks with our existing data
            foreach (KeyValuePair<string, IList<Data.BankDetails>> platformBanksPair in bankPlatformLists)
            {
                string platform = platformBanksPair.Key;
                IList<Data.BankDetails> banks = platformBanksPair.Value;

                //Create the per-platform bank details file if it doesn't exist
                if (!File.Exists(Regex.Replace(settings.BankSizePath, "{platform}", platform, RegexOptions.IgnoreCase)))
                {
                    InitBankSizesList(platform);
                }

                // Loading after the init step means a file created a moment earlier is read back
                // here.
                IList<Data.BankDetails> currentBanksList = LoadBankDetails(platform);

                foreach (Data.BankDetails bank in banks)
                {
                    //See if this bank already exists, or if this is a new one
                    Data.BankDetails currentBank = currentBanksList.FirstOrDefault(b => string.Compare(b.FilePath, bank.FilePath, StringComparison.OrdinalIgnoreCase) == 0);
                    if (currentBank == null)
                    {
                        currentBank = bank;
                        currentBanksList.Add(currentBank);
                    }

                    //Make sure we have new changelist info if this is a new bank, or if the pack name was changed
                    currentBank.PackName = bank.PackName;

                    // A bank that is no longer an asset, such as after a delete, stays in the list
                    // with size 0 and is saved that way.
                    if (!assetManager.ExistsAsAsset(bank.FilePath))
                    {
                        currentBank.CurrentSize = 0;
                    }
                    else
                    {
                        // A size that cannot be read keeps the bank's last known size.
                        currentBank.CurrentSize = Utils.GetFileSize(bank.FilePath) ?? currentBank.CurrentSize;
                    }
                }

                // Groups are built from the whole stored list, not only the changed banks, so
                // every group on the platform is shown.
                IEnumerable<Data.BankGroupDetails> bankGroupDetails = GetBankGroupSizes(currentBanksList);

                sb.AppendLine("<p>Wave Bank Groups:</p>");
                sb.AppendLine("<div class=\"indented\">");
                sb.AppendLine("<table>");
                sb.AppendLine("<tr>");
                sb.AppendLine("<th>Group Name</th>");
                sb.AppendLine("<th>Platform</th>");
                sb.AppendLine("<th>Size</th>");
                sb.AppendLine("<th>Size &#916;</th>");
                sb.AppendLine("</tr>");

                foreach (Data.BankGroupDetails bankGroupDetail in bankGroupDetails)
                {
                    // A zero change is shown as "-" rather than as zero bytes.
                    string delta = bankGroupDetail.SizeDelta == 0 ? "-" : Utils.FormatBytes(bankGroupDetail.SizeDelta);

                    sb.AppendLine("<tr>");
                    sb.AppendLine("<td>" + bankGroupDetail.Name + "</td>");
                    sb.AppendLine("<td>" + bankGroupDetail.Platform + "</td>");
                    sb.AppendLine("<td>" + Utils.FormatBytes(bankGroupDetail.CurrentSize) + "</td>");
                    sb.AppendLine("<td>" + delta + "</td>");
                    sb.AppendLine("</tr>");
                }

                sb.AppendLine("</table>");
                sb.AppendLine("</div>");

                // Saved after rendering, so the updated sizes become the stored sizes that the
                // next report compares against.
                SaveBankSizes(currentBanksList, platform);
            }
        }

        /// <summary>
        /// Loads bank data for the specified platform from the serialized bank size file
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        private List<Data.BankDetails> LoadBankDetails(string platform)
        {
            // A missing file yields an empty list, so every bank is treated as new.
            List<Data.BankDetails> bankFileData = new List<Data.BankDetails>();
            string path = Regex.Replace(settings.BankSizePath, "{platform}", platform, RegexOptions.IgnoreCase);

            if (!File.Exists(path))
            {
                return bankFileData;
            }

            using (StreamReader reader = new StreamReader(path))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // Each line is Name,PackName,FilePath,Size as SaveBankSizes writes it; for
                    // example "BANK_A,PACK_X,//root/bank_a.awc,1024" loads with a size of 1024.
                    string[] lineData = line.Split(',');
                    string bankName = lineData[0].ToUpper();
                    string packName = lineData[1].ToUpper();
                    string filePath = lineData[2];
                    int bankSize;

                    // A single unparsable size drops the whole file's contents, and since the
                    // caller saves afterwards, the file is rewritten with only the changelist's
                    // banks.
                    if (!int.TryParse(lineData[3], out bankSize))
                    {
                        logger.Warn("Could not deserialize file " + path + ", skipping file");
                        return new List<Data.BankDetails>();
                    }

                    // Original and current sizes both start at the stored value;
                    // DescribeWaveBankGroups then replaces CurrentSize for banks in the
                    // changelist.
                    Data.BankDetails details = new Data.BankDetails
                    {
                        Name = bankName,
                        FilePath = filePath,
                        Platform = platform,
                        PackName = packName,
                        OriginalSize = bankSize,
                        CurrentSize = bankSize
                    };

                    bankFileData.Add(details);
                }
            }

            return bankFileData;
        }

        /// <summary>
        /// Gets bank group data from a given collection of changelist and data files.
        /// </summary>
        /// <param name="bankDetails"></param>
        /// <returns></returns>
        private IEnumerable<Data.BankGroupDetails> GetBankGroupSizes(IEnumerable<Data.BankDetails> bankDetails)
        {
            List<Data.BankGroupDetails> bankGroupDetails = new List<Data.BankGroupDetails>();

            foreach (Data.BankDetails details in bankDetails)
            {
                // GetBankGroup returns null when no pattern matches, so unmatched banks share one
                // group whose name is null.
                string groupName = GetBankGroup(details.PackName);

                // A group is identified by name and platform together; the search is linear over
                // the groups built so far.
                Data.BankGroupDetails group = bankGroupDetails.FirstOrDefault(b => b.Name == groupName && b.Platform == details.Platform);

                if (group == null)
                {
                    group = new Data.BankGroupDetails
                    {
                        Name = groupName,
                        Platform = details.Platform
                    };

                    bankGroupDetails.Add(group);
                }

                group.Banks.Add(details);
            }

            return bankGroupDetails;
        }

        /// <summary>
        /// Finds a wave bank group that a bank pack name belongs to
        /// </summary>
        /// <param name="packName"></param>
        /// <returns></returns>
        private string GetBankGroup(string packName)
        {
            // The first group in the settings' enumeration order with any matching pattern wins;
            // patterns are unanchored regexes matched ignoring case, so "sfx" matches
            // "MY_SFX_PACK".
            foreach (KeyValuePair<string, IList<string>> pair in settings.WaveBankGroups)
            {
                string groupName = pair.Key;
                if (pair.Value.Any(pattern => Regex.IsMatch(packName, pattern, RegexOptions.IgnoreCase)))
                {
                    return groupName;
                }
            }

            return null;
        }

        /// <summary>
        /// Generates a list of bank details from the bank sizes folder and saves it
        /// </summary>
        /// <param name="platform"></param>
        private void InitBankSizesList(string platform)
        {
            // Turns the sfx folder setting into a recursive depot path, for example
            // "//root/{platform}/sfx" with PS4 becomes "//root/PS4/sfx/...".
            string path = Regex.Replace(settings.RuntimeSfxPath, "{platform}", platform, RegexOptions.IgnoreCase);

            if (!path.EndsWith("/"))
            {
                path += "/";
            }

            path += "...";

            // p4 files prints lines like "//path/bank.awc#3 - edit change 120 (binary)", so after
            // splitting on spaces args[0] holds the path with its revision and args[2] the head
            // action.
            string result = Utils.RunCommand("p4", "files " + path, true);

            List<Data.BankDetails> banks = new List<Data.BankDetails>();

            // A trailing empty line gives an empty file name, which fails the AWC check, so
            // args[2] is never read for it.
            foreach (string line in result.Split('\n'))
            {
                string[] args = line.Split(' ');
                string file = args[0].ToUpper();
                // Strips the "#rev" suffix, so "//X/B.AWC#3" becomes "//X/B.AWC".
                if (file.Contains("#"))
                {
                    file = file.Substring(0, file.IndexOf("#", StringComparison.Ordinal));
                }

                // The path is already upper-cased, so the AWC check matches any case; files whose
                // head action contains "delete" are skipped.
                if (file.EndsWith(".AWC") && !args[2].ToUpper().Contains("DELETE"))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    string packName = Utils.GetPackNameFromAwcPath(file);
                    // A size that cannot be read is stored as 0.
                    int bankSize = Utils.GetFileSize(file) ?? 0;

                    Data.BankDetails details = new Data.BankDetails
                    {
                        Name = name,
                        CurrentSize = bankSize,
                        PackName = packName,
                        Platform = platform,
                        FilePath = file
                    };

                    banks.Add(details);
                }
            }

            // Saved at once so the file exists when the caller loads it next.
            SaveBankSizes(banks, platform);
        }

        /// <summary>
        /// Serialized the data from a list of bank details to the specified platform
        /// </summary>
        /// <param name="bankDetails"></param>
        private void SaveBankSizes(IEnumerable<Data.BankDetails> bankDetails, string platform)
        {
            string path = Regex.Replace(settings.BankSizePath, "{platform}", platform, RegexOptions.IgnoreCase);
            string dir = Path.GetDirectoryName(path);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The file is overwritten each time, so the list passed in becomes the whole stored
            // state for the platform.
            using (StreamWriter writer = new StreamWriter(path))
            {
                foreach (Data.BankDetails details in bankDetails)
                {
                    writer.WriteLine("{0},{1},{2},{3}", details.Name, details.PackName, details.FilePath, details.CurrentSize);
                }
            }
        }

        /// <summary>
        /// Lists each changed bank with its current size and its size change between the previous
        /// and current revision.
        /// </summary>
        private void DescribeWaveBanks(IList<Data.P4ChangeList.ChangeListFile> files, StringBuilder sb)
        {
            if (!files.Any())
            {
                return;
            }

            sb.AppendLine("<p>Wave Bank Changes:</p>");
            sb.AppendLine("<div class=\"indented\">");
            sb.AppendLine("<table>");
            sb.AppendLine("<tr>");
            sb.AppendLine("<th>Bank Name</th>");
            sb.AppendLine("<th>Action</th>");
            sb.AppendLine("<th>Platform</th>");
            sb.AppendLine("<th>Size</th>");
            sb.AppendLine("<th>Size &#916;</th>");
            sb.AppendLine("</tr>");

            foreach (Data.P4ChangeList.ChangeListFile file in files)
            {
                string action = GetActionFromOperation(file.Operation);
                string platform = Utils.GetPlatfromFromFile(file, settings);
                int? bankSize = Utils.GetFileSize(file.File);
                // The change compares revision n-1 with revision n of the same file; a null result
                // is shown as "-".
                int? bankSizeChange = Utils.GetFileSizeChange(file.File, file.Revision - 1, file.Revision);

                sb.AppendLine("<tr>");
                sb.AppendLine("<td>" + Utils.MakePrettyFileName(file.File) + "</td>");
                sb.AppendLine("<td>" + action + "</td>");
                sb.AppendLine("<td>" + platform + "</td>");
                if (bankSize != null)
                {
                    sb.AppendLine("<td>" + Utils.FormatBytes((int)bankSize) + "</td>");
                }
                else
                {
                    sb.AppendLine("<td>-</td>");
                }

                if (bankSizeChange != null)
                {
                    sb.AppendFormat("<td>" + Utils.FormatBytes((int)bankSizeChange) + "</td>");
                }
                else
                {
                    sb.AppendLine("<td>-</td>");
                }
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
            sb.AppendLine("</div>");
        }

        /// <summary>
        /// A single logger is shared by every instance of this report.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
