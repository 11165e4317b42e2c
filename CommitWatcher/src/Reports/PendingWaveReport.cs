/*
 * Checks a committed changelist against its pending-wave list files and emails an HTML report when
 * the wave files and those lists disagree. Run is the entry point, and RequiresRun gates it first.
 * For each platform, Run gathers the committed .wav and .gesture names from fstat head actions. It
 * then compares each of that platform's pending-wave files at the committed revision with the
 * revision before, using p4 print and p4 diff2. Names the lists account for are struck out, and
 * list entries with no matching file in the changelist are collected. Whatever is left, plus any
 * list file that shrank, goes into a single email.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using static CommitWatcher.Data.P4ChangeList;
using NLog;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;



namespace CommitWatcher.Reports
{

// Runs the pending wave file report
public class PendingWaveReport
{
	// Create the logger
	private static Logger logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Used only through RequestHandler, to run fstat requests; p4 print and p4 diff2 are run by
	/// starting the p4 executable directly.
	/// </summary>
	private readonly IAssetManager assetManager = null;
	/// <summary>
	/// Supplies the sender address and the SMTP host for the report email.
	/// </summary>
	private Settings settings = null;

	/// <summary>
	/// Both arguments are stored without checks, so a null only shows up later, when Run uses it.
	/// </summary>
	public PendingWaveReport(Settings settings, IAssetManager assetManager)
	{
		this.assetManager = assetManager;
		this.settings = settings;
	}

	/// <summary>
	/// Path tests compare platforms entries against upper-cased depot paths, so an entry matches
	/// only when written in upper case. The clNumber value appears only in the email subject. With
	/// an empty platforms array no list is ever filled, so no email is sent.
	/// </summary>
	public void Run(ChangeListFile[] clFiles, IList<MailAddress> mailAddresses, string clNumber, string[] platforms)
	{
		// Check the files
		if (clFiles.Length == 0)
		{
			// An empty changelist needs no report.
			return;
		}

		// Check if this report may run
		if (!RequiresRun(clFiles))
		{
			// Nothing else runs unless some path in the changelist mentions a pending-wave
			// directory.
			return;
		}

        int platformNum = platforms.Length;

        // Full depot paths of pending-wave files that are smaller at the committed revision than
        // at the one before. This list is shared by all platforms.
        List<string> shrinkingWaveList = new List<string>();

        // Per platform: upper-cased bare names of committed wav/gesture files. Each entry is
        // struck out when a pending-wave file accounts for it, and whatever remains is reported.
        List<string>[] allRelevantAddedFiles = new List<string>[platformNum];
        List<string>[] allRelevantDeletedFiles = new List<string>[platformNum];

        // Per platform: raw lines of pending-wave files. Added holds lines present only in the
        // committed revision and deleted holds lines present only in the previous one, in both
        // cases with no matching file in the changelist.
        List<string>[] addedWaveFiles = new List<string>[platformNum];
        List<string>[] deletedWaveFiles = new List<string>[platformNum];

        // The first scan has no platform filter, so every platform starts with the same
        // wav/gesture names taken from all folders; only the pending-wave files are chosen per
        // platform.
        for (int platformCount = 0; platformCount < platformNum; ++platformCount)
        {
            allRelevantAddedFiles[platformCount] = new List<string>();
            allRelevantDeletedFiles[platformCount] = new List<string>();

            addedWaveFiles[platformCount] = new List<string>();
            deletedWaveFiles[platformCount] = new List<string>();

            // Get the content of relevant files in CL
            foreach (ChangeListFile clFile in clFiles)
            {
                // Ignore file if not wav or gesture
                if (!clFile.File.ToUpper().Contains(".WAV") && !clFile.File.ToUpper().Contains(".GESTURE"))
                    continue;

                int currentRevision = clFile.Revision;

                // fstat vs ChangeList Revision
                var fStatRequest1 = new List<string>();
                // -Ol makes fstat also return fileSize; this first scan reads only headAction.
                fStatRequest1.Add("-Ol");
                // Pinning the path to the committed revision makes headAction describe what this
                // changelist did to the file.
                fStatRequest1.Add(clFile.File + "#" + clFile.Revision);

                P4RunCmdRequest request1 = new P4RunCmdRequest("fstat", fStatRequest1);
                // ActionRequest fills in Status and RecordSet; a file whose request fails is left
                // out of both lists.
                assetManager.RequestHandler.ActionRequest(request1);

                // Check if the revision exists
                if (request1.Status != RequestStatus.Failed)
                {
                    // Records[0] is read without checking the count, so a successful fstat must
                    // return at least one record. Any action other than add, edit or delete places
                    // the file in neither list.
                    if (request1.RecordSet.Records[0].Fields["headAction"] == "add" || request1.RecordSet.Records[0].Fields["headAction"] == "edit")
                    {
                        // Only the bare file name is kept, so //depot/a/PC/Hello.wav becomes
                        // HELLO.WAV. Identical names in different folders give separate entries,
                        // and List.Remove later takes them out one at a time.
                        allRelevantAddedFiles[platformCount].Add(Path.GetFileName(clFile.File).ToUpper());
                    }
                    else if (request1.RecordSet.Records[0].Fields["headAction"] == "delete")
                    {
                        // Deleted wav/gesture names wait here to be matched by a remove entry in a
                        // pending-wave file.
                        allRelevantDeletedFiles[platformCount].Add(Path.GetFileName(clFile.File).ToUpper());
                    }
                }
            }

            // Check for differences in the pending waves
            foreach (ChangeListFile clFile in clFiles)
            {
                // Ignore file if not pending wave file
                if (!(clFile.File.ToUpper().Contains(@"\PENDINGWAVES\") || clFile.File.ToUpper().Contains(@"/PENDINGWAVES/")) || (!clFile.File.ToUpper().Contains(@"\" + platforms[platformCount] + @"\") && !clFile.File.ToUpper().Contains(@"/" + platforms[platformCount] + @"/")))
                    continue;

                // Variables
                int currentRevision = clFile.Revision;
                // At revision 1 this is 0, so the file is treated as new and its whole content
                // counts as accounting for files.
                int previousRevision = currentRevision - 1;
                string firstFileContents = "";
                string secondFileContents = "";

                // Skip if this is the first ever revision for this file
                if (previousRevision > 0)
                {
                    // fstat vs ChangeList Revision
                    var fStatRequest1 = new List<string>();
                    fStatRequest1.Add("-Ol");
                    fStatRequest1.Add(clFile.File + "#" + clFile.Revision);

                    P4RunCmdRequest request1 = new P4RunCmdRequest("fstat", fStatRequest1);
                    assetManager.RequestHandler.ActionRequest(request1);

                    // fstat vs ChangeList Revision - 1
                    var fStatRequest2 = new List<string>();
                    fStatRequest2.Clear();
                    fStatRequest2.Add("-Ol");
                    // Same query as the one above, but for the revision just before the committed
                    // one.
                    fStatRequest2.Add(clFile.File + "#" + (clFile.Revision - 1));

                    P4RunCmdRequest request2 = new P4RunCmdRequest("fstat", fStatRequest2);
                    assetManager.RequestHandler.ActionRequest(request2);

                    // Check if the prior revision exists
                    if (request1.Status != RequestStatus.Failed && !(request2.Status == RequestStatus.Failed))
                    {
                        // Not interested in deleted pending waves
                        if (request2.RecordSet.Records[0].Fields["headAction"] != "delete" && request1.RecordSet.Records[0].Fields["headAction"] != "delete")
                        {
                            // Log if file size dropped
                            int sizeCurFile = request1.RecordSet.Records[0].Fields["fileSize"] != String.Empty ? int.Parse(request1.RecordSet.Records[0].Fields["fileSize"]) : 0;
                            // An empty fileSize field counts as 0 bytes.
                            int sizePrevFile = request2.RecordSet.Records[0].Fields["fileSize"] != String.Empty ? int.Parse(request2.RecordSet.Records[0].Fields["fileSize"]) : 0;

                            // sizeCurFile is read from the committed revision and sizePrevFile
                            // from the one before it, so the test flags a list that got smaller in
                            // this commit. For example, 900 bytes now against 1200 before is
                            // reported. A committed size of 0, or an empty fileSize field, never
                            // flags.
                            if (sizeCurFile != 0 && sizeCurFile < sizePrevFile)
                            {
                                // The full depot path is kept, and it is reported without a
                                // platform label.
                                shrinkingWaveList.Add(clFile.File);
                            }

                            // Get File1 contents
                            ProcessStartInfo processInfo1 = new ProcessStartInfo("p4");
                            // Output redirection needs UseShellExecute set to false; p4 runs with
                            // the environment of the current process.
                            processInfo1.RedirectStandardOutput = true;
                            processInfo1.UseShellExecute = false;
                            processInfo1.CreateNoWindow = true;
                            processInfo1.WindowStyle = ProcessWindowStyle.Hidden;
                            // QuoteArgument keeps a depot path that contains spaces as a single
                            // argument.
                            processInfo1.Arguments = "print " + QuoteArgument(clFile.File + "#" + currentRevision);
                            Process process1 = new Process();
                            process1.StartInfo = processInfo1;
                            process1.Start();

                            // Synchronously read the first file contents
                            firstFileContents = process1.StandardOutput.ReadToEnd();
                            // The output is read to the end before waiting, so a full output pipe
                            // cannot leave the child process blocked while this side waits for it
                            // to exit.
                            process1.WaitForExit();

                            // Get File2 contents
                            processInfo1.Arguments = "print " + QuoteArgument(clFile.File + "#" + previousRevision);
                            Process process2 = new Process();
                            process2.StartInfo = processInfo1;
                            process2.Start();

                            // Synchronously read the second file contents
                            secondFileContents = process2.StandardOutput.ReadToEnd();
                            process2.WaitForExit();

                            // Split the contents into strings, one per line
                            List<string> listOne = Regex.Split(firstFileContents, "\r\n").ToList();
                            List<string> listTwo = Regex.Split(secondFileContents, "\r\n").ToList();

                            int listOneCount = listOne.Count();
                            int listTwoCount = listTwo.Count();

                            // Identify lines in list one which are the same in list two. 
                            // (Use operation names to help identify lines which have been modified)
                            for (int i = 0; i < listOneCount; ++i)
                            {
                                string input = listOne[i];

                                // Captures the text of name="..." up to its first closing quote,
                                // and needs the word operation later on the same line.
                                Match match = Regex.Match(input, @"Wave name=""(.*?)"".*?operation");

                                if (match.Success)
                                {
                                    //Group 1 of the Regex match should be the name of the wave, which can be used to identify which line is the same in each list
                                    string waveName = match.Groups[1].Value;
                                    bool found = false;

                                    for (int j = 0; j < listTwoCount && !found; ++j)
                                    {
                                        string second = listTwo[j];

                                        Match match2 = Regex.Match(second, @"Wave name=""(.*?)"".*?operation");

                                        // Match both lines exactly, remove from print output
                                        if (match2.Success && waveName == match2.Groups[1].Value)
                                        {
                                            // Removing from the list shifts the following lines
                                            // down, so the index steps back to look at the line
                                            // that now sits at slot i.
                                            listOne.Remove(input);
                                            listTwo.Remove(second);
                                            --listOneCount;
                                            --listTwoCount;
                                            --i;
                                            found = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // A line without a wave name cannot be compared, so it is
                                    // dropped from the current-revision list.
                                    listOne.Remove(input);
                                    --listOneCount;
                                    --i;
                                }
                            }

                            // Repeat previous process but the other way around to capture entries missed the first time
                            listOneCount = listOne.Count();
                            listTwoCount = listTwo.Count();
                            for (int i = 0; i < listTwoCount; ++i)
                            {
                                string second = listTwo[i];

                                Match match = Regex.Match(second, @"Wave name=""(.*?)"".*?operation");

                                if (match.Success)
                                {
                                    //Group 1 of the Regex match should be the name of the wave, which can be used to identify which line is the same in each list
                                    string waveName = match.Groups[1].Value;
                                    bool found = false;

                                    // The bound comes from listOneCount, which was refreshed just
                                    // before this loop, and it shrinks as pairs are removed.
                                    for (int j = 0; j < listOneCount && !found; ++j)
                                    {
                                        string input = listOne[j];

                                        Match match2 = Regex.Match(input, @"Wave name=""(.*?)"".*?operation");

                                        // Match both lines exactly, remove from print output
                                        if (match2.Success && waveName == match2.Groups[1].Value)
                                        {
                                            listOne.Remove(input);
                                            listTwo.Remove(second);
                                            --listOneCount;
                                            --listTwoCount;
                                            // The step back has no lasting effect, because found
                                            // ends the inner loop straight away.
                                            --j;
                                            found = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-wave lines are dropped here as in the first pass, so
                                    // only wave entries remain to be reported.
                                    listTwo.Remove(second);
                                    --listTwoCount;
                                    --i; 
                                }
                            }

                            // Do not flag edits to files which also exist in the CL
                            // (We care about files that don't already have edits in the CL)
                            listOneCount = listOne.Count();
                            for (int i = 0; i < listOneCount; ++i)
                            {
                                string input = listOne[i];

                                Match match = Regex.Match(input, @"Wave name=""(.*?)"".*?operation");
                                if (match.Success)
                                {
                                    bool relevant = true;

                                    foreach (ChangeListFile changeListFile in clFiles)
                                    {
                                        // The name is cut down to its stem, so a matching .gesture
                                        // file counts as well as the .wav file itself.
                                        if (changeListFile.File.ToUpper().Contains(match.Groups[1].Value.ToUpper().Replace(".WAV", "")))
                                        {
                                            relevant = false;
                                        }
                                    }

                                    // The whole changelist is scanned before the check, so several
                                    // matches still remove the line only once.
                                    if (!relevant)
                                    {
                                        listOne.Remove(input);
                                        --listOneCount;
                                        --i;
                                    }
                                }
                            }

                            // Repeat the last process but the other way around to capture entries missed the first time
                            listTwoCount = listTwo.Count();
                            for (int i = 0; i < listTwoCount; ++i)
                            {
                                string second = listTwo[i];

                                Match match = Regex.Match(second, @"Wave name=""(.*?)"".*?operation");
                                if (match.Success)
                                {
                                    bool relevant = true;

                                    foreach (ChangeListFile changeListFile in clFiles)
                                    {
                                        if (changeListFile.File.ToUpper().Contains(match.Groups[1].Value.ToUpper().Replace(".WAV", "")))
                                        {
                                            relevant = false;
                                        }
                                    }

                                    if (!relevant)
                                    {
                                        listTwo.Remove(second);
                                        --listTwoCount;
                                        --i;
                                    }
                                }
                            }

                            // The remaining lines have no matching wave or gesture file in the CL
                            foreach (string input in listOne)
                            {
                                // The whole XML line is stored, and the wave name is pulled back
                                // out when the report is written.
                                addedWaveFiles[platformCount].Add(input);
                            }

                            foreach (string second in listTwo)
                            {
                                deletedWaveFiles[platformCount].Add(second);
                            }
                        }

                        // This runs even when the current revision is a delete. A previous
                        // revision that was deleted means the list came back in this commit, so
                        // every entry in it counts.
                        if (request2.RecordSet.Records[0].Fields["headAction"] == "delete")
                        {
                            // The wave names in the restored list strike matching names out of
                            // this platform's added and deleted lists.
                            RemoveWavesInCurrentRevisionFromLists(clFile.File, currentRevision, ref allRelevantAddedFiles[platformCount], ref allRelevantDeletedFiles[platformCount]);
                        }
                        else
                        {
                            // Compare both revisions
                            ProcessStartInfo diffInfo = new ProcessStartInfo("p4");
                            diffInfo.RedirectStandardOutput = true;
                            diffInfo.UseShellExecute = false;
                            diffInfo.CreateNoWindow = true;
                            diffInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            // The current revision is passed first, so in diff output the lines
                            // marked '<' are the ones that come from the current revision.
                            diffInfo.Arguments = "diff2 " + QuoteArgument(clFile.File + "#" + currentRevision) + " " + QuoteArgument(clFile.File + "#" + previousRevision);
                            Process diffProcess = new Process();
                            diffProcess.StartInfo = diffInfo;
                            diffProcess.Start();

                            // Synchronously read the diff output
                            string diffContents = diffProcess.StandardOutput.ReadToEnd();
                            // As with print, the output is read before waiting on the process.
                            diffProcess.WaitForExit();

                            // diff2 output is split the same way as print output, on CRLF only.
                            string[] diffLines = Regex.Split(diffContents, "\r\n");
                            foreach (string line in diffLines)
                            {
                                // Only lines of the current revision
                                if (line.Length > 0 && line[0] == '<')
                                {
                                    // An added entry accounts for its .wav file and for the
                                    // .gesture file with the same stem. For example, Hello.wav
                                    // strikes out both HELLO.WAV and HELLO.GESTURE; a name not in
                                    // the list is simply not found.
                                    Match addMatch = Regex.Match(line, @"Wave name=""(.*?)"".*?operation=""add""");

                                    if (addMatch.Success)
                                    {
                                        // CL Contains matching wav/gesture file
                                        string name = addMatch.Groups[1].Value;
                                        allRelevantAddedFiles[platformCount].Remove(name.ToUpper());
                                        allRelevantAddedFiles[platformCount].Remove(name.ToUpper().Replace(".WAV", ".GESTURE"));
                                    }
                                    else
                                    {
                                        // A modified entry strikes out the same pair of names as
                                        // an added one.
                                        Match modifyMatch = Regex.Match(line, @"Wave name=""(.*?)"".*?operation=""modify""");

                                        if (modifyMatch.Success)
                                        {
                                            // CL Contains matching wav/gesture file
                                            string name = modifyMatch.Groups[1].Value;
                                            allRelevantAddedFiles[platformCount].Remove(name.ToUpper());
                                            allRelevantAddedFiles[platformCount].Remove(name.ToUpper().Replace(".WAV", ".GESTURE"));
                                        }
                                        else
                                        {
                                            // A removed entry clears only the matching name from
                                            // the deleted list; it has no gesture variant.
                                            Match removeMatch = Regex.Match(line, @"Wave name=""(.*?)"".*?operation=""remove""");

                                            if (removeMatch.Success)
                                            {
                                                // CL Contains matching wav/gesture file
                                                string name = removeMatch.Groups[1].Value;
                                                allRelevantDeletedFiles[platformCount].Remove(name.ToUpper());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Remove all the waves in this file. They represent no change
                        RemoveWavesInCurrentRevisionFromLists(clFile.File, currentRevision, ref allRelevantAddedFiles[platformCount], ref allRelevantDeletedFiles[platformCount]);
                    }
                }
                else
                {
                    // Remove all the waves in this file. They represent no change
                    RemoveWavesInCurrentRevisionFromLists(clFile.File, currentRevision, ref allRelevantAddedFiles[platformCount], ref allRelevantDeletedFiles[platformCount]);
                }
            }
        }

        // The per-platform scan is done; what follows decides whether to report and then writes
        // the email.
        logger.Info("Running pending wave report");
        // Keep only the wave files in the lists
        for(int i = 0; i < platformNum; ++i)
        {
            // Gesture names are only there to be struck out. Any that remain are dropped here, so
            // the report lists .wav files only. The index steps back after each removal.
            for (int j = 0; j < allRelevantAddedFiles[i].Count(); ++j)
            {
                if (!allRelevantAddedFiles[i][j].ToUpper().Contains(".WAV"))
                {
                    allRelevantAddedFiles[i].Remove(allRelevantAddedFiles[i][j]);
                    --j;
                }
            }
            for (int j = 0; j < allRelevantDeletedFiles[i].Count(); ++j)
            {
                if (!allRelevantDeletedFiles[i][j].ToUpper().Contains(".WAV"))
                {
                    allRelevantDeletedFiles[i].Remove(allRelevantDeletedFiles[i][j]);
                    --j;
                }
            }
        }
        

        // The platform loop stops as soon as any list, on any platform, is non-empty.
        bool reportRequired = shrinkingWaveList.Count() != 0;
        for (int platformCount = 0; platformCount < platformNum && !reportRequired; ++platformCount)
        {
            reportRequired |= 0 != addedWaveFiles[platformCount].Count;
            reportRequired |= 0 != deletedWaveFiles[platformCount].Count;

            reportRequired |= 0 != allRelevantAddedFiles[platformCount].Count;
            reportRequired |= 0 != allRelevantDeletedFiles[platformCount].Count;
        }

        if (reportRequired)
        {
            // Any failure while building or sending the email is logged rather than thrown, so Run
            // returns normally either way.
            try
            {
                // Compose email body
                StringBuilder sb = new StringBuilder();

                // Sender and subject are fixed here; the body is set only after the HTML is
                // complete.
                MailMessage m = new MailMessage() {
                   From = settings.From,
                   Subject = string.Format("PendingWave file commit error report for CL " + clNumber),
                   IsBodyHtml = true
                };
                
                // With no recipients at all, SmtpClient.Send throws, and the catch below logs it.
                foreach (MailAddress mailAddress in mailAddresses)
                {
                    m.To.Add(mailAddress);
                }

                // The page is HTML 4.01 with an inline style sheet, so it needs no external
                // resources.
                sb.AppendLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01//EN\"" + " \"http://www.w3.org/TR/html4/strict.dtd\">");
                sb.AppendLine("<html>");
                sb.AppendLine("<head>");
                sb.AppendLine("<style type=\"text/css\">");
                sb.AppendLine("<!--");
                sb.AppendLine("body, table");
                sb.AppendLine("{");
                sb.AppendLine("font: 11px/24px Verdana, Arial, Helvetica, sans-serif;");
                sb.AppendLine("}");
                sb.AppendLine("div.indented");
                sb.AppendLine("{");
                sb.AppendLine("padding-left: 50pt;");
                sb.AppendLine("padding-right: 50pt;");
                sb.AppendLine("}");
                sb.AppendLine("table");
                sb.AppendLine("{");
                sb.AppendLine("border-collapse: collapse;");
                sb.AppendLine("margin: 8px 0px;");
                sb.AppendLine("}");
                sb.AppendLine("table td, table th");
                sb.AppendLine("{");
                sb.AppendLine("padding: 2px 15px;");
                sb.AppendLine("}");
                sb.AppendLine("table th");
                sb.AppendLine("{");
                sb.AppendLine("border-top: 1px solid #FB7A31;");
                sb.AppendLine("border-bottom: 1px solid #FB7A31;");
                sb.AppendLine("background: #FFC;");
                sb.AppendLine("font-weight: bold;");
                sb.AppendLine("}");
                sb.AppendLine("table td");
                sb.AppendLine("{");
                sb.AppendLine("border-bottom: 1px solid #CCC;");
                sb.AppendLine("padding: 0 0.5em;");
                sb.AppendLine("}");
                sb.AppendLine("-->");
                sb.AppendLine("</style>");
                sb.AppendLine("</head>");

                sb.AppendLine("<body>");

                // Shrinking files come first, as full depot paths, and are not split by platform.
                if (shrinkingWaveList.Count() != 0)
                {
                    sb.AppendLine("<p>");
                    sb.AppendLine("The following pendingwave files have gone down in size:");
                    sb.AppendLine("<br>");

                    foreach (string s in shrinkingWaveList)
                    {
                        sb.AppendLine(s);
                        sb.AppendLine("<br>");
                    }
                }

                // Each platform gets up to four sections, in a fixed order: unmatched added files,
                // unmatched deleted files, list additions, and list removals.
                for (int platformCount = 0; platformCount < platformNum; ++platformCount)
                {
                    if (allRelevantAddedFiles[platformCount].Count != 0)
                    {
                        // Add paragraphs here
                        sb.AppendLine("<p>");
                        sb.AppendLine("The following wave files have been added/modified with no match in the pendingWave file:");
                        sb.AppendLine("<br>");
                        // The platform label lets readers tell the per-platform sections apart.
                        sb.AppendLine("PLATFORM: " + platforms[platformCount]);
                        sb.AppendLine("<br>");
                        foreach (string fileName in allRelevantAddedFiles[platformCount])
                        {
                            sb.AppendLine(fileName);
                            sb.AppendLine("<br>");
                        }
                    }

                    if (allRelevantDeletedFiles[platformCount].Count != 0)
                    {
                        // Add paragraphs here
                        sb.AppendLine("<p>");
                        sb.AppendLine("The following wave files have been deleted with no match in the pendingWave file:");
                        sb.AppendLine("</br>");
                        sb.AppendLine("PLATFORM: " + platforms[platformCount]);
                        sb.AppendLine("<br>");
                        foreach (string fileName in allRelevantDeletedFiles[platformCount])
                        {
                            sb.AppendLine(fileName);
                            sb.AppendLine("<br>");
                        }
                    }

                    // Each stored line matched the wave-name pattern when it was kept, so
                    // Groups[1] holds the wave name that is printed.
                    if (addedWaveFiles[platformCount].Count != 0)
                    {
                        // Add paragraphs here
                        sb.AppendLine("<p>");
                        sb.AppendLine("The following wave files have been added to the pendingWave file with no matching wave or gesture file in the CL:");
                        sb.AppendLine("<br>");
                        sb.AppendLine("PLATFORM: " + platforms[platformCount]);
                        sb.AppendLine("<br>");
                        foreach (string fileName in addedWaveFiles[platformCount])
                        {
                            Match match = Regex.Match(fileName, @"Wave name=""(.*?)"".*?operation");
                            sb.AppendLine(match.Groups[1].Value.ToString());
                            sb.AppendLine("<br>");
                        }
                    }

                    // List removals are taken from the previous revision's lines that are still
                    // left after the passes above.
                    if (deletedWaveFiles[platformCount].Count != 0)
                    {
                        // Add paragraphs here
                        sb.AppendLine("<p>");
                        sb.AppendLine("The following wave files have been removed from the pendingWave file with no matching wave or gesture file in the CL:");
                        sb.AppendLine("PLATFORM: " + platforms[platformCount]);
                        sb.AppendLine("</br>");
                        foreach (string fileName in deletedWaveFiles[platformCount])
                        {
                            Match match = Regex.Match(fileName, @"Wave name=""(.*?)"".*?operation");
                            sb.AppendLine(match.Groups[1].Value.ToString());
                            sb.AppendLine("<br>");
                        }
                    }
                }

                sb.AppendLine("</body>");
                sb.AppendLine("</html>");

                // Assign email body
                m.Body = sb.ToString();

                // The client uses settings.SmtpHost on the default port, and it is disposed once
                // the message has been sent.
                using (SmtpClient smtp = new SmtpClient(settings.SmtpHost))
                {
                    smtp.Send(m);
                }

            }
            catch (Exception e)
            {
                // The full exception text, stack included, goes to the log.
                logger.Error(e.ToString());
            }
        }
    }

    // Find out if there is any files from the pendingWaves directory
    private bool RequiresRun(ChangeListFile[] clFiles)
    {
        // Each changelist entry is reduced to its depot path.
        IEnumerable<string> files = clFiles.Select(file => file.File);

        // This test is looser than the one in Run: PENDINGWAVES anywhere in a path is enough, in
        // any case and without slashes. Run can therefore go ahead and still find no platform
        // pending-wave file.
        bool requiresRun = files.Any(ext => !string.IsNullOrEmpty(ext) && ext.ToUpper().Contains("PENDINGWAVES"));

        return requiresRun;
    }

    // Take the waves from the fileName for a specific revision, and remove them from addedFileList / deletedFileList.
    private void RemoveWavesInCurrentRevisionFromLists(string fileName, int revision, ref List<string> addedFileList, ref List<string> deletedFileList)
    {
        // Prints one revision of a pending-wave file and strikes out every name it lists, with no
        // diff involved. This covers lists that are new, restored, or whose fstat failed.
        ProcessStartInfo processInfo1 = new ProcessStartInfo("p4");
        processInfo1.RedirectStandardOutput = true;
        processInfo1.UseShellExecute = false;
        processInfo1.CreateNoWindow = true;
        processInfo1.WindowStyle = ProcessWindowStyle.Hidden;
        // The path and revision are quoted as one argument, in the same way as in Run.
        processInfo1.Arguments = "print " + QuoteArgument(fileName + "#" + revision);
        Process process = new Process();
        process.StartInfo = processInfo1;
        process.Start();

        // Synchronously read the standard output of the spawned process.
        string pendingWaveContents = process.StandardOutput.ReadToEnd();
        // The output is read before waiting, as with the other p4 calls.
        process.WaitForExit();

        // Unlike the diff branch in Run, every line is used, not just the changed ones.
        List<string> strList = Regex.Split(pendingWaveContents, "\r\n").ToList();

        // Do not flag edits to files which also exist in the CL
        foreach (string input in strList)
        {
            // We need to identify the operation performed
            Match match = Regex.Match(input, @"Wave name=""(.*?)"".*?operation=""(add|modify)""");

            // Added and modified entries strike out the .wav name and its .gesture counterpart,
            // exactly as the diff branch in Run does.
            if (match.Success)
            {
                // CL Contains matching wav/gesture file
                string name = match.Groups[1].Value;
                addedFileList.Remove(name.ToUpper());
                addedFileList.Remove(name.ToUpper().Replace(".WAV", ".GESTURE"));
            }
            else
            {
                Match match2 = Regex.Match(input, @"Wave name=""(.*?)"".*?operation=""remove""");

                // A removed entry clears only the matching name from the deleted list.
                if (match2.Success)
                {
                    // CL Contains matching wav/gesture file
                    string name = match2.Groups[1].Value;
                    deletedFileList.Remove(name.ToUpper());
                }
            }
        }
    }

    // Wrap a command line argument in quotes
    private static string QuoteArgument(string argument)
    {
        // Escapes embedded quotes and wraps the whole value in quotes. For example, //depot/My
        // Dir/a.xml#3 becomes "//depot/My Dir/a.xml#3" as a single argument.
        return "\"" + argument.Replace("\"", "\\\"") + "\"";
    }
}
}
