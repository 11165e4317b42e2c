/*
 * Helpers that run the p4 command-line client and parse its text output, plus formatting of byte
 * counts, decimals and file paths and lookup of platform and pack names from paths. RunCommand is
 * the single route to external processes: GetFileSize, GetFileSizeChange and RetrieveChangeList
 * each build p4 arguments, call it, and split the returned text on spaces and newlines. None of
 * the helpers keep state between calls.
 */
using System;
using static CommitWatcher.Data.P4ChangeList;
using System.Diagnostics;
using System.Linq;
using CommitWatcher.Enums;
using System.IO;

namespace CommitWatcher
{
    public class Utils
    {
        /// <summary>
        /// Runs a process and throws on a non-zero exit code. Standard error is read
        /// asynchronously while standard output is read, so neither pipe can fill and block.
        /// Returns null when needOutput is false.
        /// </summary>
        public static string RunCommand(string command, string args, bool needOutput = true)
        {
            Process process = new Process()
            {
                StartInfo = { FileName = command },
                EnableRaisingEvents = false
            };

            process.StartInfo.Arguments = args;

            process.StartInfo.ErrorDialog = false;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = needOutput;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = false;

            Console.WriteLine("Command: {0} {1}", command, args);

            process.Start();

            var errorReader = process.StandardError.ReadToEndAsync();

            string output = null;

            // When needOutput is false, standard output is not redirected and the child writes
            // straight to this console.
            if (needOutput)
            {
                output = process.StandardOutput.ReadToEnd();
            }

            string error = errorReader.Result;

            process.WaitForExit();
            int exitCode = process.ExitCode;
            // ExitCode is copied to a local first because the property cannot be read once the
            // process object is disposed.
            process.Dispose();

            if (exitCode != 0)
            {
                throw new Exception("Command failed with exit code " + exitCode.ToString() + ": " + error);
            }

            return output;
        }

        public static int? GetFileSize(string file)
        {
            string output = RunCommand("p4", string.Format("sizes \"{0}\"", file), true);

            // The second space-separated token is taken as the byte count, e.g. "//depot/a.txt#3
            // 2048 bytes" gives 2048; int.Parse throws if that token is not a number.
            string[] tokens = output.Split(new char[] { ' ' });

            // unable to retrieve file size?
            if (tokens.Length < 2)
            {
                return null;
            }

            return int.Parse(tokens[1]);
        }

        public static int? GetFileSizeChange(string file, int rev0, int rev1)
        {
            // One p4 sizes call returns one line per revision in argument order, and the result is
            // the rev1 size minus the rev0 size, e.g. 2048 then 3072 gives 1024, and a shrinking
            // file gives a negative number.
            string output = RunCommand("p4", string.Format("sizes \"{0}#{1}\" \"{0}#{2}\"", file, rev0, rev1), true);

            string[] lines = output.Split(new char[] { '\n' });

            // unable to retrieve file size?
            if (lines.Length < 2)
            {
                return null;
            }

            // Trim removes the carriage return left behind when the output is split on '\n' alone.
            string[] line0 = lines[0].Trim().Split(new char[] { ' ' });
            string[] line1 = lines[1].Trim().Split(new char[] { ' ' });

            // sanity check
            if (line0.Length < 3 || line1.Length < 3)
            {
                // Null is returned when either line lacks the three tokens of path, size and unit.
                return null;
            }

            int size0 = int.Parse(line0[1]);
            int size1 = int.Parse(line1[1]);

            return size1 - size0;
        }

        /// <summary>
        /// Walks the "p4 describe -s" output as a small state machine: the first line is the
        /// header, following lines are the comment until the "Affected files ..." line, and after
        /// that each line is read as a file entry.
        /// </summary>
        public static ChangeList RetrieveChangeList(string changeListNumber)
        {
            ChangeList cl = new ChangeList();

            // p4 describe for all files submitted
            string cmdOutput = Utils.RunCommand("p4", "describe -s \"" + changeListNumber + "\"", true);

            // parse change list re data
            var cmdLines = cmdOutput.Split(new char[] { '\n' }).Select(l => l.Trim());
            ChangeParseState parseState = ChangeParseState.ChangeHeader;

            cl.Comment = string.Empty;
            cl.ChangeListNumber = changeListNumber;

            var fileList = new System.Collections.ArrayList();
            
            foreach (string line in cmdLines)
            {
                switch (parseState)
                {
                    case ChangeParseState.ChangeHeader:
                        cl.Header = line;
                        parseState = ChangeParseState.ChangeComment;
                        break;

                    case ChangeParseState.ChangeComment:
                        if (line.StartsWith("Affected files ..."))
                        {
                            parseState = ChangeParseState.ChangeFilelist;
                        }
                        else
                        {
                            // Comment lines are joined with no separator, and blank lines add
                            // nothing after trimming.
                            cl.Comment += line;
                        }
                        break;

                    case ChangeParseState.ChangeFilelist:
                        string[] tokens = line.Split(new char[] { ' ' });

                        // A file line such as "... //depot/a.txt#4 edit" splits into three tokens:
                        // a marker, path#revision and the operation; blank lines and lines with
                        // any other token count are skipped.
                        if (tokens.Length == 3)
                        {
                            ChangeListFile cf = new ChangeListFile();

                            cf.Operation = tokens[2];

                            string[] file_tokens = tokens[1].Split(new char[] { '#' });

                            if (file_tokens.Length == 2)
                            {
                                cf.File = file_tokens[0];
                                // int.Parse throws if the text after '#' is not a number, which
                                // aborts the whole parse.
                                cf.Revision = int.Parse(file_tokens[1]);

                                fileList.Add(cf);
                            }
                        }

                        break;
                }
            }
            cl.Files = (ChangeListFile[])fileList.ToArray(typeof(ChangeListFile));           
            return cl;
        }

        /// <summary>
        /// Keeps every segment after the first "Objects" or "Waves" folder plus the file name, e.g.
        /// "//depot/Audio/Waves/SFX/a.wav" gives "SFX/a.wav"; with neither folder present only the
        /// file name is returned.
        /// </summary>
        public static string MakePrettyFileName(string fileName)
        {
            string[] tokens = fileName.Split('/');
            string parsedFileName = string.Empty;
            bool startCut = false;

            // go through each token
            // start cuttin when we have the Objects token
            // filter out the last token (actual file name)
            foreach (var token in tokens)
            {
                if (token.Equals("Objects", System.StringComparison.OrdinalIgnoreCase) || token.Equals("Waves", System.StringComparison.OrdinalIgnoreCase))
                {
                    startCut = true;
                    continue;
                }

                // Segments are compared by value, so any earlier segment equal to the file name is
                // also appended without a slash, even before the cut starts.
                if (token == tokens[tokens.Length - 1]) // last token (file name)
                {
                    parsedFileName += token;
                    continue;
                }

                if (startCut)
                {
                    parsedFileName = parsedFileName + token + "/";
                }
            }

            return parsedFileName; 
        }

        /// <summary>
        /// Formats byte data into relative Megabytes or Gigabytes
        /// </summary>
        /// <param name="input">Size in bytes</param>
        public static string FormatBytes(long input)
        {
            // The sign is kept apart so scaling works on the absolute value.
            string prefix = input < 0 ? "-" : string.Empty;

            double dByteCount = (double)input;

            if (dByteCount < 0)
                dByteCount *= -1;

            // The result is always at least in KB, e.g. 1536 gives "1.50KB"; the tests are
            // strictly greater than, so 1048576 bytes gives "1024.00KB" rather than "1.00MB".
            dByteCount /= 1024.00;

            string magnitude = "KB";

            if (dByteCount > 1024)
            {
                dByteCount /= 1024.00;
                magnitude = "MB";
            }
            if (dByteCount > 1024)
            {
                dByteCount /= 1024.00;
                magnitude = "GB";
            }

            return string.Format("{0}{1:0.00}{2}", prefix, dByteCount, magnitude);
        }

        /// <summary>
        /// Formats double values based on max number of decimal places to output
        /// </summary>
        /// <param name="value">Original value</param>
        /// <param name="maxDecimalPlaces">Max decimal places to output</param>
        public static string FormatDecimalValue(double value, uint maxDecimalPlaces = 2)
        {
            switch(maxDecimalPlaces)
            {
                case 0:
                    {
                        // The cast truncates toward zero, e.g. 2.9 gives "2" and -2.9 gives "-2".
                        return ((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                default:
                    {
                        // For the default of 2 this builds "{0:0.00}", so 3.456 rounds to "3.46",
                        // 3.10 trims to "3.1" and 3.00 trims to "3".
                        string formatString = "{0:0.";

                        for(int i = 0; i < maxDecimalPlaces; i++)
                        {
                            formatString += "0";
                        }

                        formatString += "}";

                        string output = string.Format(formatString, value);

                        output = output.TrimEnd('0');

                        output = output.TrimEnd('.');

                        return output;
                    }
            }
        }

        /// <summary>
        /// Returns the platform for a specified changelist file
        /// </summary>
        /// <param name="file">P4 changelist file to scan</param>
        /// <param name="commitWatcherSettings">Settings for this server</param>
        public static string GetPlatfromFromFile(ChangeListFile file, Settings commitWatcherSettings)
        {
            // The first configured platform whose name appears anywhere in the path, ignoring
            // case, wins, so the order of Platforms decides between names that contain one
            // another.
            foreach (string platform in commitWatcherSettings.Platforms)
            {
                if(file.File.ToUpper().Contains(platform.ToUpper()))
                    return platform;
            }

            throw new Exception(string.Format("The platform for file {0} could not be found in the commit watcher settings!", file.File));
        }

        public static string GetPackNameFromAwcPath(string awcPath)
        {
            string upperPath = awcPath.ToUpper();

            // This is a substring test, so "SFX" inside a longer folder name also matches.
            if (!upperPath.Contains("SFX"))
            {
                return null;
            }

            upperPath = upperPath.Replace('/', '\\');

            // Returns the segment after the first "SFX", e.g. "x\\SFX\\PACK\\b.awc" gives "PACK".
            // The +4 assumes a separator follows "SFX". A file directly in the SFX folder has no
            // pack, and gives null.
            string packName = upperPath.Substring(upperPath.IndexOf("SFX") + 4);

            int packNameLength = packName.IndexOf('\\');
            return packNameLength < 0 ? null : packName.Substring(0, packNameLength);
        }
    }
}
