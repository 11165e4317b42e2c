/*
 * Runs the Perforce "reconcile" command through the P4 .NET API and turns its tagged output into
 * FileSpec objects. ReconcileCmdFlags picks the switches, and ReconcileCmdOptions turns each set
 * flag, plus a non-negative changelist, into a command option. Every ReconcileFiles overload
 * passes its work to runFileListCmd. That helper builds a P4Command from the file arguments, runs
 * it with the options, maps each tagged record to a FileSpec, and throws when the run fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Perforce.P4;

namespace Solvitra.AssetManager.P4API.ReconcileExtensions
{

    /// <summary>
    /// Each value is its own bit so flags can be combined; for example Add | Delete is 0x0C and
    /// produces both -a and -d.
    /// </summary>
    [Flags]
    public enum ReconcileCmdFlags
    {
        None = 0,
        Preview = 0x01,
        Edit = 0x02,
        Add = 0x04,
        Delete = 0x08,
        Force = 0x10,
        Ignore = 0x20,
        ModTime = 0x40
    }

    public class ReconcileCmdOptions : Options
    {
        public ReconcileCmdOptions(ReconcileCmdFlags flags, int changelist)
        {
            // A negative changelist leaves -c out entirely, while 0 is still sent as "-c 0".
            if (changelist >= 0)
            {
                this["-c"] = changelist.ToString();
            }
            if (flags.HasFlag(ReconcileCmdFlags.Add))
            {
                // Switches that take no argument are stored with a null value.
                this["-a"] = null;
            }
            if (flags.HasFlag(ReconcileCmdFlags.Delete))
            {
                this["-d"] = null;
            }
            if (flags.HasFlag(ReconcileCmdFlags.Edit))
            {
                this["-e"] = null;
            }
            if (flags.HasFlag(ReconcileCmdFlags.Preview))
            {
                this["-n"] = null;
            }
            if (flags.HasFlag(ReconcileCmdFlags.Force))
            {
                this["-f"] = null;
            }
            if (flags.HasFlag(ReconcileCmdFlags.Ignore))
            {
                this["-I"] = null;
            }
            if (flags.HasFlag(ReconcileCmdFlags.ModTime))
            {
                this["-m"] = null;
            }
        }
    }

    public static class ClientExtensions
    {
        public static IList<FileSpec> ReconcileFiles(this Client client, Connection connection, ReconcileCmdOptions options)
        {
            // With no files given, the params array arrives empty rather than null, so the
            // file-argument branch below still builds the command.
            return runFileListCmd(client, connection, "reconcile", options);
        }
        public static IList<FileSpec> ReconcileFiles(this Client client, Connection connection, ReconcileCmdOptions options, params FileSpec[] files)
        {
            return runFileListCmd(client, connection, "reconcile", options, files);
        }
        public static IList<FileSpec> ReconcileFiles(this Client client, Connection connection, IList<FileSpec> files, ReconcileCmdOptions options)
        {
            // ToArray is called on files before delegating, so files must not be null here.
            return runFileListCmd(client, connection, "reconcile", options, files.ToArray());
        }
                
        // Executes the specified command with the given list of files and options.
        private static List<FileSpec> runFileListCmd(this Client client, Connection connection, string cmdName, Options options, params FileSpec[] files)
        {
            // A null commandData means no DataSet is attached to the command.
            return runFileListCmd(client, connection, cmdName, options, null, files);
        }
        // Alternate version with optional command data.
        private static List<FileSpec> runFileListCmd(this Client client, Connection connection, string cmdName, Options options, string commandData, params FileSpec[] files)
        {
            string[] fileParams = null;
            P4Command cmd = null;
            if (files != null)
            {
                // Only add and reconcile receive unescaped path strings; any other command name
                // gets escaped strings.
                if (cmdName == "add" || cmdName == "reconcile")
                {
                    fileParams = FileSpec.ToStrings(files);
                }
                else
                {
                    fileParams = FileSpec.ToEscapedStrings(files);
                }
                cmd = new P4Command(connection, cmdName, true, fileParams);
            }
            else
            {
                cmd = new P4Command(connection, cmdName, true);
            }

            if (!String.IsNullOrEmpty(commandData))
            {
                cmd.DataSet = commandData;
            }
            P4CommandResult results = cmd.Run(options);
            if (results.Success)
            {
                // A successful run with no tagged records falls through to the final return and
                // yields null, not an empty list.
                if (results.TaggedOutput != null && results.TaggedOutput.Count > 0)
                {
                    List<FileSpec> fileList = new List<FileSpec>();
                    foreach (TaggedObject obj in results.TaggedOutput)
                    {
                        // The revision stays -1 only when no revision key exists; a value that
                        // fails to parse sets it to 0, because TryParse writes 0 on failure.
                        int rev = -1;
                        string resultPath;
                        DepotPath depotPath = null;
                        ClientPath clientPath = null;
                        LocalPath localPath = null;

                        // Keys are checked in priority order: workRev first, then haveRev, then
                        // rev.
                        if (obj.ContainsKey("workRev"))
                        {
                            Int32.TryParse(obj["workRev"], out rev);
                        }
                        else if (obj.ContainsKey("haveRev"))
                        {
                            Int32.TryParse(obj["haveRev"], out rev);
                        }
                        else if (obj.ContainsKey("rev"))
                        {
                            Int32.TryParse(obj["rev"], out rev);
                        }

                        if (obj.ContainsKey("depotFile"))
                        {
                            resultPath = obj["depotFile"];
                            depotPath = new DepotPath(PathSpec.UnescapePath(resultPath));
                        }
                        if (obj.ContainsKey("clientFile"))
                        {
                            resultPath = obj["clientFile"];
                            // A value starting with "//" is treated as client syntax; any other
                            // value is taken as a local path and fills both clientPath and
                            // localPath.
                            if (resultPath.StartsWith("//"))
                            {
                                clientPath = new ClientPath(PathSpec.UnescapePath(resultPath));
                            }
                            else
                            {
                                clientPath = new ClientPath(PathSpec.UnescapePath(resultPath));
                                localPath = new LocalPath(PathSpec.UnescapePath(resultPath));
                            }
                        }
                        // A "path" key replaces any localPath already set from clientFile.
                        if (obj.ContainsKey("path"))
                        {
                            localPath = new LocalPath(obj["path"]);
                        }

                        fileList.Add(new FileSpec(depotPath, clientPath, localPath, new Revision(rev)));
                    }
                    return fileList;
                }
            }
            else
            {
                // A failed run does not return; it raises the server's error list as a
                // P4Exception.
                throw new P4Exception(results.ErrorList);
            }

            return null;
        }
    }
}
