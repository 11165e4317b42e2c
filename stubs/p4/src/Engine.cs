// Stand-in for a Perforce server answering commands: the commands the audio tools run (through
// the p4 program, the asset-manager stand-in and the Perforce.P4 stand-in), worked on the depot
// folder (DepotDb). Each command gives tagged records (named as Perforce names its tagged fields)
// and the text lines that the p4 program prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace P4Stub
{
    public class P4Record : Dictionary<string, string>
    {
        /// <summary>The field's value, or null when the record lacks it.</summary>
        public string Get(string key)
        {
            string value;
            return TryGetValue(key, out value) ? value : null;
        }
    }

    public enum OutputKind
    {
        Info,
        Warning,
        Error,
        Data
    }

    /// <summary>
    /// What a command gave: tagged records, and its output in order (text lines, warnings,
    /// errors, file content).
    /// </summary>
    public class P4Result
    {
        public List<P4Record> Records = new List<P4Record>();
        public List<KeyValuePair<OutputKind, object>> Output = new List<KeyValuePair<OutputKind, object>>();

        public List<string> Errors
        {
            get { return Texts(OutputKind.Error); }
        }

        public List<string> Warnings
        {
            get { return Texts(OutputKind.Warning); }
        }

        private List<string> Texts(OutputKind kind)
        {
            return Output.Where(o => o.Key == kind).Select(o => (string)o.Value).ToList();
        }
    }

    public class Engine
    {
        /// <summary>
        /// Depot and workspace paths are compared ignoring case everywhere here, so paths that
        /// differ only in case name one file, whereas a Perforce server running case-sensitive
        /// keeps them apart.
        /// </summary>
        private static readonly StringComparison Ic = StringComparison.OrdinalIgnoreCase;
        private static readonly string[] ReadOnlyCommands = { "describe", "sizes", "diff2", "print", "files", "fstat", "changes" };

        private readonly P4Settings settings;
        private DepotDb db;
        private ClientRec client;
        private P4Result result;

        public Engine(P4Settings settings)
        {
            this.settings = settings;
        }

        private string Folder
        {
            // P4PORT is read as a local folder holding the depot data, unlike Perforce, where it
            // names a server's host and port; a missing folder makes every command fail as if the
            // server could not be reached.
            get { return string.IsNullOrEmpty(settings.Port) ? null : Path.GetFullPath(settings.Port); }
        }

        /// <summary>The workspace's local root; null when the depot or the workspace is unknown.</summary>
        public string ClientRoot
        {
            get { return Read(() => client == null ? null : client.Root); }
        }

        /// <summary>A depot, workspace or local path as a local path; a folder keeps its trailing separator.</summary>
        public string ToLocalPath(string path)
        {
            return Read(() =>
            {
                var depot = ToDepot(path);
                var local = depot == null ? null : DepotToLocal(depot.EndsWith("...") ? depot.Substring(0, depot.Length - 3) : depot);
                return local ?? (path.StartsWith("//") ? path : NormLocal(path));
            });
        }

        /// <summary>A depot, workspace or local path as a depot path (unchanged when not mapped).</summary>
        public string ToDepotPath(string path)
        {
            return Read(() => ToDepot(path) ?? path);
        }

        /// <summary>
        /// A path as a file argument: a folder (ending in a separator, a local folder, or holding
        /// depot files) gets "/..." so that it names every file below it.
        /// </summary>
        public string ToFileSpec(string path)
        {
            return Read(() =>
            {
                if (path.EndsWith("..."))
                    return path;
                if (path.EndsWith("/") || path.EndsWith("\\"))
                    return path.TrimEnd('/', '\\') + "/...";
                var depot = ToDepot(path);
                var local = depot == null ? null : DepotToLocal(depot);
                bool folder = (local != null && Directory.Exists(local)) || (!path.StartsWith("//") && Directory.Exists(NormLocal(path)))
                    || (depot != null && db.Files.Keys.Any(f => f.StartsWith(depot + "/", Ic)));
                return folder ? path + "/..." : path;
            });
        }

        /// <summary>A change specification for "change -i".</summary>
        public static string ChangeSpec(string number, string description)
        {
            return "Change:\t" + number + "\n\nDescription:\n" + string.Join("\n", (description ?? string.Empty).Split('\n').Select(l => "\t" + l.TrimEnd('\r'))) + "\n";
        }

        /// <summary>Runs one command (as "p4 cmd args" would) with the given standard input.</summary>
        public P4Result Run(string command, IEnumerable<string> args, string input = null)
        {
            lock (this)
            {
                result = new P4Result();
                bool connected = Read(() =>
                {
                    Dispatch(command, args.ToList(), input ?? string.Empty);
                    if (!ReadOnlyCommands.Contains(command))
                        db.Save();
                    return true;
                });
                if (!connected)
                    Error("Connect to server failed; check $P4PORT.");
                return result;
            }
        }

        private T Read<T>(Func<T> func)
        {
            lock (this)
            {
                var folder = Folder;
                if (folder == null || !Directory.Exists(folder))
                    return default(T);
                return DepotDb.Locked(folder, () =>
                {
                    db = DepotDb.Load(folder);
                    ClientRec c;
                    client = db.Clients.TryGetValue(settings.Client ?? string.Empty, out c) ? c : null;
                    return func();
                });
            }
        }

        private void Dispatch(string command, List<string> args, string input)
        {
            switch (command)
            {
                case "fstat": Fstat(Opts.Parse(args, "")); break;
                case "files": Files(Opts.Parse(args, "")); break;
                case "sizes": Sizes(Opts.Parse(args, "")); break;
                case "print": Print(Opts.Parse(args, "o")); break;
                case "diff2": Diff2(Opts.Parse(args, "")); break;
                case "describe": Describe(Opts.Parse(args, "")); break;
                case "changes": Changes(Opts.Parse(args, "s m")); break;
                case "change": Change(Opts.Parse(args, "d"), input); break;
                case "user": User(Opts.Parse(args, ""), input); break;
                case "client": Client(Opts.Parse(args, ""), input); break;
                // Commands not listed here, such as opened, have or where, get the unknown-command
                // error in this stub, although Perforce answers them.
                default:
                    if (client == null)
                    {
                        if (new[] { "sync", "edit", "add", "delete", "lock", "revert", "submit", "integrate", "resolve", "reconcile" }.Contains(command))
                            Error("Client '" + settings.Client + "' unknown - use 'client' command to create it.");
                        else
                            Error("Unknown command.  Try 'p4 help' for info.");
                        return;
                    }
                    switch (command)
                    {
                        case "sync": Sync(Opts.Parse(args, "")); break;
                        case "edit": OpenHeld(Opts.Parse(args, "c"), "edit"); break;
                        case "add": Add(Opts.Parse(args, "c")); break;
                        case "delete": OpenHeld(Opts.Parse(args, "c"), "delete"); break;
                        case "lock": Lock(Opts.Parse(args, "c")); break;
                        case "revert": Revert(Opts.Parse(args, "c")); break;
                        case "submit": Submit(Opts.Parse(args, "c d")); break;
                        case "integrate": Integrate(Opts.Parse(args, "c")); break;
                        case "resolve": Resolve(Opts.Parse(args, "c")); break;
                        case "reconcile": Reconcile(Opts.Parse(args, "c")); break;
                    }
                    break;
            }
        }

        #region Output

        private void Info(string text, P4Record record = null)
        {
            result.Output.Add(new KeyValuePair<OutputKind, object>(OutputKind.Info, text));
            if (record != null)
                result.Records.Add(record);
        }

        private void Warn(string text)
        {
            result.Output.Add(new KeyValuePair<OutputKind, object>(OutputKind.Warning, text));
        }

        private void Error(string text)
        {
            result.Output.Add(new KeyValuePair<OutputKind, object>(OutputKind.Error, text));
        }

        private static P4Record Rec(params object[] pairs)
        {
            var record = new P4Record();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (pairs[i + 1] != null)
                    record[(string)pairs[i]] = Convert.ToString(pairs[i + 1], CultureInfo.InvariantCulture);
            }
            return record;
        }

        private static string Date(long time)
        {
            return DateTimeOffset.FromUnixTimeSeconds(time).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        #endregion

        #region Paths

        private static string NormLocal(string path)
        {
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            return Path.GetFullPath(path);
        }

        private string RootDir
        {
            get { return NormLocal(client.Root).TrimEnd('/', '\\'); }
        }

        /// <summary>A local path (absolute, or relative to the working folder) as a depot path; null when not mapped.</summary>
        private string LocalToDepot(string local)
        {
            if (client == null)
                return null;
            var full = NormLocal(Path.Combine(settings.Cwd ?? Environment.CurrentDirectory, Path.DirectorySeparatorChar == '/' ? local.Replace('\\', '/') : local));
            if (!full.StartsWith(RootDir + Path.DirectorySeparatorChar, Ic) && !string.Equals(full, RootDir, Ic))
                return null;
            var rel = full.Substring(RootDir.Length).TrimStart('/', '\\').Replace('\\', '/');
            foreach (var view in Enumerable.Reverse(client.View))
            {
                if (rel.StartsWith(view[1], Ic))
                    return view[0] + rel.Substring(view[1].Length);
            }
            return null;
        }

        private string DepotToLocal(string depot)
        {
            if (client == null)
                return null;
            foreach (var view in Enumerable.Reverse(client.View))
            {
                if (depot.StartsWith(view[0], Ic))
                    return Path.Combine(RootDir, (view[1] + depot.Substring(view[0].Length)).Replace('/', Path.DirectorySeparatorChar));
            }
            return null;
        }

        /// <summary>Depot path of a depot, workspace ("//client/...") or local path; null when not mapped.</summary>
        private string ToDepot(string path)
        {
            if (client != null && path.StartsWith("//" + client.Name + "/", Ic))
                return LocalToDepot(Path.Combine(RootDir, path.Substring(client.Name.Length + 3)));
            if (path.StartsWith("//"))
                return path;
            return LocalToDepot(path);
        }

        private class FileArg
        {
            public string Original;
            public string Pattern;
            public string Rev;
            public Regex Regex;

            public bool Wild
            {
                get { return Pattern.Contains("..."); }
            }
        }

        /// <summary>Splits "path#rev" / "path@change" and maps the path into depot syntax.</summary>
        private FileArg Arg(string arg)
        {
            int mark = arg.LastIndexOfAny(new[] { '#', '@' });
            var path = mark >= 0 ? arg.Substring(0, mark) : arg;
            var fileArg = new FileArg { Original = arg, Rev = mark >= 0 ? arg.Substring(mark) : null };
            fileArg.Pattern = path.Length == 0 ? "//..." : ToDepot(path);
            if (fileArg.Pattern != null)
                fileArg.Regex = new Regex("^" + Regex.Escape(fileArg.Pattern).Replace(@"\.\.\.", ".*") + "$", RegexOptions.IgnoreCase);
            return fileArg;
        }

        private List<FileArg> Args(Opts opts, bool defaultAll)
        {
            var files = opts.Files.Count == 0 && defaultAll ? new List<string> { "//..." } : opts.Files;
            var args = new List<FileArg>();
            foreach (var arg in files.Select(Arg))
            {
                if (arg.Pattern == null)
                    Warn(arg.Original + " - file(s) not in client view.");
                else
                    args.Add(arg);
            }
            return args;
        }

        /// <summary>Depot files (with revisions, or opened here) that the argument names.</summary>
        private List<string> Match(FileArg arg, bool mappedOnly)
        {
            var names = db.Files.Keys.Concat(db.Opened.Where(o => o.Client == client?.Name).Select(o => o.DepotFile))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(f => arg.Regex.IsMatch(f) && (!mappedOnly || DepotToLocal(f) != null))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
            return names;
        }

        /// <summary>The revision that a revision spec names (null: none, or no such file).</summary>
        private FileRev At(string file, string rev)
        {
            List<FileRev> revs;
            if (!db.Files.TryGetValue(file, out revs) || revs.Count == 0)
                return null;
            if (rev == null)
                return revs.Last();
            int n;
            // Only numeric "#rev" and "@change" specs are understood; anything else, such as
            // #head, #have, #none, a label or a date, gives null and so reads as "no such
            // file(s)", unlike Perforce, which accepts those forms.
            if (!int.TryParse(rev.Substring(1), out n))
                return null;
            return rev[0] == '#' ? revs.FirstOrDefault(r => r.Rev == n) : revs.LastOrDefault(r => r.Change <= n);
        }

        private int HaveRev(string file)
        {
            int have;
            return db.HaveOf(client.Name).TryGetValue(file, out have) ? have : 0;
        }

        private OpenRec OpenedHere(string file)
        {
            return db.Opened.FirstOrDefault(o => o.Client == client.Name && string.Equals(o.DepotFile, file, Ic));
        }

        private static string TypeOf(byte[] content)
        {
            return content != null && content.Take(8192).Contains((byte)0) ? "binary" : "text";
        }

        private static void WriteLocal(string local, byte[] content, bool writable)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            if (File.Exists(local))
                File.SetAttributes(local, FileAttributes.Normal);
            File.WriteAllBytes(local, content);
            if (!writable)
                File.SetAttributes(local, FileAttributes.ReadOnly);
        }

        private static void DeleteLocal(string local)
        {
            if (File.Exists(local))
            {
                File.SetAttributes(local, FileAttributes.Normal);
                File.Delete(local);
            }
        }

        private static void MakeWritable(string local)
        {
            if (File.Exists(local))
                File.SetAttributes(local, FileAttributes.Normal);
        }

        private static string LocalDigest(string local)
        {
            return File.Exists(local) ? DepotDb.Digest(File.ReadAllBytes(local)) : null;
        }

        /// <summary>Text content as lines (CRLF, LF or CR endings).</summary>
        private static string[] Lines(byte[] content)
        {
            var text = Encoding.UTF8.GetString(content);
            var lines = Regex.Split(text, "\r\n|\n|\r");
            return text.EndsWith("\n") || text.EndsWith("\r") ? lines.Take(lines.Length - 1).ToArray() : lines;
        }

        #endregion

        #region Reading commands

        private void Fstat(Opts opts)
        {
            foreach (var arg in Args(opts, false))
            {
                bool any = false;
                foreach (var file in Match(arg, false))
                {
                    var rev = At(file, arg.Rev);
                    var open = client == null ? null : OpenedHere(file);
                    if (rev == null && open == null)
                        continue;
                    any = true;
                    // Only these fields are given; Perforce's fstat also reports others, such as
                    // headChange, headType and the opened file's change.
                    var record = Rec("depotFile", file, "clientFile", DepotToLocal(file), "headAction", rev?.Action, "headTime", rev?.Time, "headRev", rev?.Rev,
                        "haveRev", client != null && HaveRev(file) > 0 ? HaveRev(file) : (int?)null, "action", open?.Action, "workRev", open?.WorkRev,
                        "fileSize", opts.Has("Ol") && rev != null && rev.Action != "delete" ? rev.Size : (long?)null,
                        "digest", opts.Has("Ol") && rev != null && rev.Action != "delete" ? rev.Digest : null);
                    foreach (var kv in record)
                        Info("... " + kv.Key + " " + kv.Value);
                    Info("", record);
                }
                if (!any)
                    Warn(arg.Original + " - no such file(s).");
            }
        }

        /// <summary>Each named file's revision (skipping files with none at that revision).</summary>
        private IEnumerable<FileRev> Revisions(Opts opts, bool withDeleted)
        {
            foreach (var arg in Args(opts, false))
            {
                var revs = Match(arg, false).Select(f => At(f, arg.Rev)).Where(r => r != null && (withDeleted || r.Action != "delete")).ToList();
                if (revs.Count == 0)
                    Warn(arg.Original + " - no such file(s).");
                foreach (var rev in revs)
                    yield return rev;
            }
        }

        private void Files(Opts opts)
        {
            foreach (var rev in Revisions(opts, true))
                Info(rev.DepotFile + "#" + rev.Rev + " - " + rev.Action + " change " + rev.Change + " (" + rev.Type + ")",
                    Rec("depotFile", rev.DepotFile, "rev", rev.Rev, "change", rev.Change, "action", rev.Action, "type", rev.Type, "time", rev.Time));
        }

        private void Sizes(Opts opts)
        {
            foreach (var rev in Revisions(opts, false))
                Info(rev.DepotFile + "#" + rev.Rev + " " + rev.Size + " bytes", Rec("depotFile", rev.DepotFile, "rev", rev.Rev, "fileSize", rev.Size));
        }

        private void Print(Opts opts)
        {
            foreach (var rev in Revisions(opts, false))
            {
                if (!opts.Has("q"))
                    Info(rev.DepotFile + "#" + rev.Rev + " - " + rev.Action + " change " + rev.Change + " (" + rev.Type + ")");
                var content = db.Content(rev);
                if (rev.Type == "text")
                {
                    var text = Encoding.UTF8.GetString(content);
                    content = Encoding.UTF8.GetBytes(Regex.Replace(text, "\r\n|\n|\r", "\r\n"));
                }
                // "-o localFile" writes the content to that file instead of printing it.
                if (opts.Value("o") != null)
                    File.WriteAllBytes(Path.Combine(settings.Cwd ?? string.Empty, opts.Value("o")), content);
                else
                    result.Output.Add(new KeyValuePair<OutputKind, object>(OutputKind.Data, content));
            }
        }

        /// <summary>Compares two revisions and prints a normal diff of the first against the second.</summary>
        private void Diff2(Opts opts)
        {
            if (opts.Files.Count != 2)
            {
                Error("Usage: diff2 [ -d<flags> -q -t -u ] file file2");
                return;
            }
            var args = opts.Files.Select(Arg).ToList();
            var revs = args.Select(a => a.Pattern == null ? null : Match(a, false).Select(f => At(f, a.Rev)).FirstOrDefault(r => r != null && r.Action != "delete")).ToList();
            for (int i = 0; i < 2; i++)
            {
                if (revs[i] == null)
                {
                    Warn(args[i].Original + " - no such file(s).");
                    return;
                }
            }
            var a0 = revs[0];
            var b0 = revs[1];
            var kind = a0.Digest == b0.Digest ? "identical" : a0.Type != "text" || b0.Type != "text" ? "types" : "content";
            Info("==== " + a0.DepotFile + "#" + a0.Rev + " (" + a0.Type + ") - " + b0.DepotFile + "#" + b0.Rev + " (" + b0.Type + ") ==== " + kind);
            if (kind == "content")
            {
                foreach (var line in Diff.Normal(Lines(db.Content(a0)), Lines(db.Content(b0))))
                    Info(line);
            }
        }

        private void Describe(Opts opts)
        {
            foreach (var arg in opts.Files)
            {
                int number;
                ChangeRec change;
                if (!int.TryParse(arg, out number) || !db.Changes.TryGetValue(number, out change))
                {
                    Error(arg + " - no such changelist.");
                    continue;
                }
                var record = Rec("change", change.Number, "user", change.User, "client", change.Client, "time", change.Time, "desc", change.Description, "status", change.Status);
                var files = change.Status == "submitted"
                    ? db.Files.Values.SelectMany(r => r).Where(r => r.Change == number).Select(r => new { r.DepotFile, r.Rev, r.Action }).ToList()
                    : db.Opened.Where(o => o.Change == number).Select(o => new { o.DepotFile, Rev = o.WorkRev, o.Action }).ToList();
                files = files.OrderBy(f => f.DepotFile, StringComparer.OrdinalIgnoreCase).ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    record["depotFile" + i] = files[i].DepotFile;
                    record["action" + i] = files[i].Action;
                    record["rev" + i] = files[i].Rev.ToString();
                }
                Info("Change " + change.Number + " by " + change.User + "@" + change.Client + " on " + Date(change.Time) + (change.Status == "pending" ? " *pending*" : ""), record);
                Info("");
                foreach (var line in change.Description.TrimEnd('\n').Split('\n'))
                    Info("\t" + line);
                Info("");
                Info("Affected files ...");
                Info("");
                // Only the list of affected files is printed; no diffs follow, whereas p4 describe
                // without -s also prints diffs of the changed text files.
                foreach (var file in files)
                    Info("... " + file.DepotFile + "#" + file.Rev + " " + file.Action);
                Info("");
            }
        }

        private void Changes(Opts opts)
        {
            var args = Args(opts, false);
            var changes = db.Changes.Values
                .Where(c => opts.Value("s") == null || c.Status == opts.Value("s"))
                .Where(c => args.Count == 0 || args.Any(a => (c.Status == "submitted"
                    ? db.Files.Values.SelectMany(r => r).Where(r => r.Change == c.Number).Select(r => r.DepotFile)
                    : db.Opened.Where(o => o.Change == c.Number).Select(o => o.DepotFile)).Any(a.Regex.IsMatch)))
                .OrderByDescending(c => c.Number)
                .Take(opts.Value("m") == null ? int.MaxValue : int.Parse(opts.Value("m")));
            foreach (var c in changes)
            {
                var desc = opts.Has("l") ? "\n\n\t" + c.Description.TrimEnd('\n').Replace("\n", "\n\t") + "\n" : " '" + new string(c.Description.Replace('\n', ' ').Take(31).ToArray()) + "'";
                Info("Change " + c.Number + " on " + Date(c.Time) + " by " + c.User + "@" + c.Client + (c.Status == "pending" ? " *pending*" : "") + desc,
                    Rec("change", c.Number, "time", c.Time, "user", c.User, "client", c.Client, "status", c.Status, "desc", c.Description));
            }
        }

        #endregion

        #region Specifications

        /// <summary>Reads a form ("Name: value" lines, indented continuation lines) into fields.</summary>
        private static Dictionary<string, List<string>> Form(string input)
        {
            var form = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> current = null;
            foreach (var raw in input.Replace("\r", "").Split('\n'))
            {
                if (raw.StartsWith("#"))
                    continue;
                var m = Regex.Match(raw, @"^(\w+):\s*(.*)$");
                if (m.Success)
                {
                    form[m.Groups[1].Value] = current = new List<string>();
                    if (m.Groups[2].Value.Length > 0)
                        current.Add(m.Groups[2].Value.Trim());
                }
                else if (current != null && (raw.StartsWith("\t") || raw.StartsWith(" ")))
                    current.Add(raw.Substring(1));
            }
            return form;
        }

        private static string First(Dictionary<string, List<string>> form, string name)
        {
            List<string> values;
            return form.TryGetValue(name, out values) && values.Count > 0 ? values[0] : null;
        }

        private bool PendingChange(string value, out int number)
        {
            number = 0;
            if (value == null || value == "default" || value == "0")
                return true;
            ChangeRec change;
            if (!int.TryParse(value, out number) || !db.Changes.TryGetValue(number, out change))
            {
                Error("Change " + value + " unknown.");
                return false;
            }
            if (change.Status != "pending")
            {
                Error("Change " + value + " is already committed.");
                return false;
            }
            return true;
        }

        private void Change(Opts opts, string input)
        {
            if (opts.Value("d") != null)
            {
                int number;
                if (!PendingChange(opts.Value("d"), out number))
                    return;
                int open = db.Opened.Count(o => o.Change == number);
                if (number == 0 || open > 0)
                {
                    Error("Change " + number + " has " + open + " open file(s) associated with it and can't be deleted.");
                    return;
                }
                db.Changes.Remove(number);
                Info("Change " + number + " deleted.", Rec("change", number));
            }
            else if (opts.Has("i"))
            {
                var form = Form(input);
                var id = First(form, "Change") ?? "new";
                List<string> desc;
                var description = form.TryGetValue("Description", out desc) ? string.Join("\n", desc) + "\n" : "\n";
                int number;
                if (id == "new")
                {
                    if (client == null)
                    {
                        Error("Client '" + settings.Client + "' unknown - use 'client' command to create it.");
                        return;
                    }
                    number = ++db.Counter;
                    db.Changes[number] = new ChangeRec { Number = number, Status = "pending", User = settings.User, Client = client.Name, Time = Now(), Description = description };
                }
                else if (PendingChange(id, out number))
                    db.Changes[number].Description = description;
                else
                    return;
                Info("Change " + number + (id == "new" ? " created." : " updated."), Rec("change", number));
            }
            else
                Error("Usage: change [ -i | -d ] [ changelist# ]");
        }

        private void User(Opts opts, string input)
        {
            if (opts.Has("i"))
            {
                var form = Form(input);
                var name = First(form, "User") ?? settings.User;
                db.Users[name] = new UserRec { Name = name, Email = First(form, "Email") ?? name + "@" + Environment.MachineName };
                Info("User " + name + " saved.", Rec("User", name));
                return;
            }
            var user = opts.Files.Count > 0 ? opts.Files[0] : settings.User;
            UserRec rec;
            if (!db.Users.TryGetValue(user, out rec))
                rec = new UserRec { Name = user, Email = user + "@" + Environment.MachineName };
            Info("User:\t" + rec.Name, Rec("User", rec.Name, "Email", rec.Email));
            Info("");
            Info("Email:\t" + rec.Email);
        }

        private void Client(Opts opts, string input)
        {
            if (!opts.Has("i"))
            {
                Error("Usage: client -i");
                return;
            }
            var form = Form(input);
            var name = First(form, "Client") ?? settings.Client;
            var rec = new ClientRec { Name = name, Root = First(form, "Root") ?? settings.Cwd };
            List<string> view;
            foreach (var line in form.TryGetValue("View", out view) ? view : new List<string>())
            {
                var parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Exclusion mappings (a leading "-") are dropped rather than applied, and lines
                // that do not split into exactly two words are skipped, so quoted paths with
                // spaces are lost; Perforce honours both.
                if (parts.Length != 2 || parts[0].StartsWith("-"))
                    continue;
                var clientPrefix = "//" + name + "/";
                if (!parts[1].StartsWith(clientPrefix, Ic))
                {
                    Error("Mapping '" + parts[1] + "' is not under '" + clientPrefix + "...'.");
                    return;
                }
                // Removing "..." turns each mapping into a plain path prefix, so "*" and
                // positional wildcards have no special meaning here, and a "..." that is not at
                // the end only matches where that literal prefix does.
                rec.View.Add(new[] { parts[0].Replace("...", ""), parts[1].Substring(clientPrefix.Length).Replace("...", "") });
            }
            db.Clients[name] = rec;
            Info("Client " + name + " saved.", Rec("Client", name));
        }

        #endregion

        #region Workspace commands

        private void Sync(Opts opts)
        {
            var have = db.HaveOf(client.Name);
            foreach (var arg in Args(opts, true))
            {
                var files = Match(arg, true);
                if (files.Count == 0)
                {
                    Warn(arg.Original + " - no such file(s).");
                    continue;
                }
                bool changed = false;
                foreach (var file in files)
                {
                    var target = At(file, arg.Rev);
                    if (target != null && target.Action == "delete")
                        target = null;
                    int haveRev = HaveRev(file);
                    if ((target == null && haveRev == 0) || (target != null && target.Rev == haveRev && !opts.Has("f")))
                        continue;
                    var open = OpenedHere(file);
                    var local = DepotToLocal(file);
                    changed = true;
                    if (open != null)
                    {
                        Warn(file + "#" + (target == null ? "none" : target.Rev.ToString()) + " - is opened and not being changed");
                        continue;
                    }
                    string how = target == null ? "deleted as " : haveRev == 0 ? "added as " : target.Rev == haveRev ? "refreshing " : "updating ";
                    Info(file + "#" + (target == null ? "none" : target.Rev.ToString()) + " - " + how + local,
                        Rec("depotFile", file, "clientFile", local, "rev", target?.Rev, "action", how.Split(' ')[0], "fileSize", target?.Size));
                    if (target == null)
                    {
                        DeleteLocal(local);
                        have.Remove(file);
                    }
                    else
                    {
                        WriteLocal(local, db.Content(target), false);
                        have[file] = target.Rev;
                    }
                }
                if (!changed)
                    Warn(arg.Original + " - file(s) up-to-date.");
            }
        }

        private OpenRec Open(string file, string action, int change, int workRev, string type)
        {
            var open = new OpenRec { Client = client.Name, DepotFile = file, Change = change, Action = action, Type = type, User = settings.User, WorkRev = workRev, FromFile = "", };
            db.Opened.Add(open);
            Info(file + "#" + workRev + " - opened for " + action,
                Rec("depotFile", file, "clientFile", DepotToLocal(file), "workRev", workRev, "action", action, "type", type));
            return open;
        }

        private bool AlreadyOpened(string file)
        {
            var open = OpenedHere(file);
            if (open != null)
                Warn(file + " - currently opened for " + open.Action);
            return open != null;
        }

        /// <summary>Opens the workspace's files for edit or delete (a deleted file leaves the workspace).</summary>
        private void OpenHeld(Opts opts, string action)
        {
            int change;
            if (!PendingChange(opts.Value("c"), out change))
                return;
            foreach (var arg in Args(opts, false))
            {
                var files = Match(arg, true).Where(f => HaveRev(f) > 0).ToList();
                if (files.Count == 0)
                    Warn(arg.Original + " - file(s) not on client.");
                foreach (var file in files.Where(f => !AlreadyOpened(f)))
                {
                    var head = db.Head(file);
                    Open(file, action, change, HaveRev(file), head.Type);
                    if (action == "delete")
                        DeleteLocal(DepotToLocal(file));
                    else
                        MakeWritable(DepotToLocal(file));
                    if (action == "edit" && HaveRev(file) < head.Rev)
                        Info("... " + file + " - must sync/resolve #" + head.Rev + " before submitting");
                }
            }
        }

        private void Add(Opts opts)
        {
            int change;
            if (!PendingChange(opts.Value("c"), out change))
                return;
            foreach (var arg in Args(opts, false))
            {
                var file = arg.Pattern;
                var head = db.Head(file);
                if (DepotToLocal(file) == null)
                    Warn(arg.Original + " - file(s) not in client view.");
                else if (AlreadyOpened(file))
                    continue;
                else if (head != null && head.Action != "delete")
                    Warn(file + " - can't add existing file");
                else
                {
                    var local = DepotToLocal(file);
                    Open(file, "add", change, head == null ? 1 : head.Rev + 1, File.Exists(local) ? TypeOf(File.ReadAllBytes(local)) : "text");
                    MakeWritable(local);
                }
            }
        }

        /// <summary>Files opened in this workspace, in the -c changelist and named by the arguments.</summary>
        private List<OpenRec> OpenedFiles(Opts opts, out bool ok)
        {
            int change = -1;
            ok = opts.Value("c") == null || PendingChange(opts.Value("c"), out change);
            var args = Args(opts, false);
            var files = db.Opened.Where(o => o.Client == client.Name && (change < 0 || o.Change == change)
                && (opts.Files.Count == 0 || args.Any(a => a.Regex.IsMatch(o.DepotFile)))).ToList();
            if (ok && files.Count == 0)
                Warn((opts.Files.Count == 0 ? "" : string.Join(" ", opts.Files) + " - ") + "file(s) not opened on this client.");
            return files;
        }

        private void Lock(Opts opts)
        {
            bool ok;
            foreach (var open in OpenedFiles(opts, out ok))
            {
                var other = db.Opened.FirstOrDefault(o => o != open && o.Locked && string.Equals(o.DepotFile, open.DepotFile, Ic));
                if (other != null)
                {
                    Warn(open.DepotFile + " - already locked by " + other.User + "@" + other.Client);
                    continue;
                }
                open.Locked = true;
                Info(open.DepotFile + " - locked", Rec("depotFile", open.DepotFile, "clientFile", DepotToLocal(open.DepotFile)));
            }
        }

        private void Revert(Opts opts)
        {
            if (opts.Files.Count == 0 && opts.Value("c") == null && !opts.Has("a"))
            {
                Error("Usage: revert [ -a -k -c changelist# ] files...");
                return;
            }
            bool ok;
            var files = OpenedFiles(opts, out ok);
            if (opts.Has("a"))
            {
                files = files.Where(o => (o.Action == "edit" || o.Action == "integrate") && !o.Unresolved
                    && LocalDigest(DepotToLocal(o.DepotFile)) == At(o.DepotFile, "#" + o.WorkRev)?.Digest).ToList();
            }
            foreach (var open in files)
            {
                var local = DepotToLocal(open.DepotFile);
                string how = open.Action == "add" ? "abandoned" : open.Action == "branch" ? "deleted" : "reverted";
                Info(open.DepotFile + "#" + open.WorkRev + " - was " + open.Action + ", " + how,
                    Rec("depotFile", open.DepotFile, "clientFile", local, "oldAction", open.Action, "action", how, "haveRev", open.WorkRev));
                db.Opened.Remove(open);
                if (opts.Has("k"))
                    continue;
                if (open.Action == "branch")
                    DeleteLocal(local);
                else if (open.Action != "add")
                {
                    var rev = At(open.DepotFile, "#" + open.WorkRev);
                    if (rev != null && rev.Action != "delete")
                        WriteLocal(local, db.Content(rev), false);
                }
            }
        }

        private void Submit(Opts opts)
        {
            int number;
            ChangeRec change;
            if (opts.Value("c") != null)
            {
                if (!PendingChange(opts.Value("c"), out number))
                    return;
                change = db.Changes[number];
                if (!string.Equals(change.Client, client.Name, Ic))
                {
                    Error("Change " + number + " belongs to client " + change.Client + ".");
                    return;
                }
            }
            else if (opts.Value("d") != null)
            {
                var args = Args(opts, false);
                var opened = db.Opened.Where(o => o.Client == client.Name && o.Change == 0 && (args.Count == 0 || args.Any(a => a.Regex.IsMatch(o.DepotFile)))).ToList();
                if (opened.Count == 0)
                {
                    Error("No files to submit from the default changelist.");
                    return;
                }
                number = ++db.Counter;
                change = db.Changes[number] = new ChangeRec { Number = number, Status = "pending", User = settings.User, Client = client.Name, Time = Now(), Description = opts.Value("d") + "\n" };
                opened.ForEach(o => o.Change = number);
            }
            else
            {
                Error("Usage: submit [ -c changelist# | -d description ]");
                return;
            }

            var files = db.Opened.Where(o => o.Change == number).OrderBy(o => o.DepotFile, StringComparer.OrdinalIgnoreCase).ToList();
            var problems = new List<string>();
            if (files.Count == 0)
                problems.Add("No files to submit.");
            foreach (var open in files)
            {
                var head = db.Head(open.DepotFile);
                var local = DepotToLocal(open.DepotFile);
                var other = db.Opened.FirstOrDefault(o => o != open && o.Locked && string.Equals(o.DepotFile, open.DepotFile, Ic));
                if (open.Unresolved)
                    problems.Add(open.DepotFile + " - must resolve before submitting");
                else if ((open.Action == "edit" || open.Action == "delete") && head != null && open.WorkRev < head.Rev)
                    problems.Add(open.DepotFile + " - must resolve #" + head.Rev + " before submitting");
                else if (other != null)
                    problems.Add(open.DepotFile + " - locked by " + other.User + "@" + other.Client);
                else if (open.Action != "delete" && !File.Exists(local))
                    problems.Add("open for read: " + local + ": No such file or directory");
            }
            if (problems.Count > 0)
            {
                problems.ForEach(Error);
                if (files.Count > 0)
                    Error("Submit aborted -- fix problems then use 'p4 submit -c " + number + "'.");
                return;
            }

            // A changelist created before a later one was submitted gets the next number.
            if (db.Changes.Values.Any(c => c.Status == "submitted" && c.Number > number))
            {
                db.Changes.Remove(number);
                var renumbered = ++db.Counter;
                foreach (var open in files)
                    open.Change = renumbered;
                change.Number = renumbered;
                db.Changes[renumbered] = change;
                Info("Change " + number + " renamed change " + renumbered + " and submitted.");
                number = renumbered;
            }
            Info("Submitting change " + number + ".");
            Info("Locking " + files.Count + " files ...");
            var now = Now();
            foreach (var open in files)
            {
                var head = db.Head(open.DepotFile);
                var local = DepotToLocal(open.DepotFile);
                var content = open.Action == "delete" ? null : File.ReadAllBytes(local);
                var rev = new FileRev
                {
                    DepotFile = head?.DepotFile ?? open.DepotFile,
                    Rev = head == null ? 1 : head.Rev + 1,
                    Action = open.Action,
                    Change = number,
                    Type = open.Action == "add" && open.Type == "text" ? TypeOf(content) : open.Type,
                    Time = now,
                    Size = content == null ? 0 : content.Length,
                    Digest = content == null ? "" : db.Store(content)
                };
                db.RevsOf(rev.DepotFile).Add(rev);
                db.Opened.Remove(open);
                if (content == null)
                    db.HaveOf(client.Name).Remove(rev.DepotFile);
                else
                {
                    db.HaveOf(client.Name)[rev.DepotFile] = rev.Rev;
                    File.SetAttributes(local, FileAttributes.ReadOnly);
                }
                Info(rev.Action + " " + rev.DepotFile + "#" + rev.Rev, Rec("depotFile", rev.DepotFile, "rev", rev.Rev, "action", rev.Action));
            }
            change.Status = "submitted";
            change.Time = now;
            Info("Change " + number + " submitted.", Rec("submittedChange", number));
        }

        private void Integrate(Opts opts)
        {
            int change;
            if (!PendingChange(opts.Value("c"), out change))
                return;
            if (opts.Files.Count != 2)
            {
                Error("Usage: integrate [ -c changelist# ] fromFile[revRange] toFile");
                return;
            }
            var from = Arg(opts.Files[0]);
            var to = Arg(opts.Files[1]);
            if (from.Pattern == null || to.Pattern == null)
            {
                Warn((from.Pattern == null ? from : to).Original + " - file(s) not in client view.");
                return;
            }
            var sources = Match(from, false).Select(f => At(f, from.Rev)).Where(r => r != null && r.Action != "delete").ToList();
            if (sources.Count == 0)
            {
                Warn(from.Original + " - no such file(s).");
                return;
            }
            foreach (var source in sources)
            {
                var target = from.Wild ? to.Pattern.Replace("...", "") + source.DepotFile.Substring(from.Pattern.IndexOf("...")) : to.Pattern;
                var local = DepotToLocal(target);
                var head = db.Head(target);
                if (local == null)
                {
                    Warn(target + " - file(s) not in client view.");
                    continue;
                }
                var open = OpenedHere(target);
                if (open != null)
                {
                    Warn(target + " - can't integrate (already opened for " + open.Action + ")");
                    continue;
                }
                // An integration counts as already done only when the target head has the same
                // content as the chosen source revision; Perforce instead keeps integration
                // records and integrates every source revision not yet integrated, while this stub
                // always takes a single revision (startFromRev is simply one below it).
                if (head != null && head.Action != "delete" && head.Digest == source.Digest)
                {
                    Warn(target + " - all revision(s) already integrated.");
                    continue;
                }
                bool branch = head == null || head.Action == "delete";
                int workRev = branch ? (head == null ? 1 : head.Rev + 1) : head.Rev;
                Info(target + "#" + workRev + " - " + (branch ? "branch/sync" : "integrate") + " from " + source.DepotFile + "#" + source.Rev,
                    Rec("depotFile", target, "clientFile", local, "workRev", workRev, "action", branch ? "branch" : "integrate", "fromFile", source.DepotFile, "startFromRev", source.Rev - 1, "endFromRev", source.Rev));
                if (branch)
                    WriteLocal(local, db.Content(source), true);
                else if (HaveRev(target) != head.Rev)
                {
                    WriteLocal(local, db.Content(head), true);
                    db.HaveOf(client.Name)[target] = head.Rev;
                }
                else
                    MakeWritable(local);
                db.Opened.Add(new OpenRec
                {
                    Client = client.Name, DepotFile = target, Change = change, Action = branch ? "branch" : "integrate", Type = source.Type,
                    User = settings.User, WorkRev = workRev, FromFile = source.DepotFile, FromRev = source.Rev, Unresolved = !branch
                });
            }
        }

        private void Resolve(Opts opts)
        {
            bool ok;
            var files = OpenedFiles(opts, out ok).Where(o => o.Unresolved).ToList();
            if (ok && files.Count == 0)
                Warn("No file(s) to resolve.");
            foreach (var open in files)
            {
                var local = DepotToLocal(open.DepotFile);
                var theirs = At(open.FromFile, "#" + open.FromRev);
                var yoursUnchanged = LocalDigest(local) == At(open.DepotFile, "#" + open.WorkRev)?.Digest;
                // No merging is done: the file takes the source content with -at or when the
                // workspace file is unchanged, counts as resolved when it already equals the
                // source, and is otherwise skipped. Perforce's resolve can also merge (-am) or
                // keep yours (-ay).
                string how = opts.Has("at") || yoursUnchanged ? "copy from" : LocalDigest(local) == theirs.Digest ? "ignored" : null;
                Info(local + " - merging " + open.FromFile + "#" + open.FromRev);
                if (how == null)
                {
                    Warn(local + " - resolve skipped.");
                    continue;
                }
                Info(local + " - " + how + " " + open.FromFile + "#" + open.FromRev,
                    Rec("clientFile", local, "fromFile", open.FromFile, "startFromRev", open.FromRev - 1, "endFromRev", open.FromRev, "how", how, "resolveType", "content"));
                if (how == "copy from")
                    WriteLocal(local, db.Content(theirs), true);
                open.Unresolved = false;
            }
        }

        /// <summary>
        /// Opens for add, edit and delete what the workspace holds differently from the depot:
        /// new files, changed files and files that are gone (all three unless -a, -e or -d limit it).
        /// </summary>
        private void Reconcile(Opts opts)
        {
            int change;
            if (!PendingChange(opts.Value("c"), out change))
                return;
            bool all = !opts.Has("a") && !opts.Has("e") && !opts.Has("d");
            var cwd = NormLocal(settings.Cwd ?? Environment.CurrentDirectory);
            var scope = opts.Files.Count > 0 ? opts.Files
                : new List<string> { (cwd.StartsWith(RootDir + Path.DirectorySeparatorChar, Ic) || string.Equals(cwd, RootDir, Ic) ? cwd : RootDir) + "/..." };
            foreach (var arg in scope.Select(Arg))
            {
                if (arg.Pattern == null)
                {
                    Warn(arg.Original + " - file(s) not in client view.");
                    continue;
                }
                var candidates = new List<string>();
                if (arg.Wild)
                {
                    var dir = DepotToLocal(arg.Pattern.Substring(0, arg.Pattern.IndexOf("...")));
                    if (dir != null && Directory.Exists(dir))
                        candidates.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(LocalToDepot).Where(f => f != null && arg.Regex.IsMatch(f)));
                    candidates.AddRange(Match(arg, true).Where(f => HaveRev(f) > 0));
                }
                else
                    candidates.Add(arg.Pattern);
                bool any = false;
                foreach (var file in candidates.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    if (OpenedHere(file) != null)
                        continue;
                    var local = DepotToLocal(file);
                    var head = db.Head(file);
                    bool exists = File.Exists(local);
                    int have = HaveRev(file);
                    string action = null;
                    if (exists && (head == null || head.Action == "delete"))
                        action = all || opts.Has("a") ? "add" : null;
                    else if (exists && head != null && LocalDigest(local) != (At(file, have > 0 ? "#" + have : null) ?? head).Digest)
                        action = all || opts.Has("e") ? "edit" : null;
                    else if (!exists && have > 0)
                        action = all || opts.Has("d") ? "delete" : null;
                    if (action == null)
                        continue;
                    any = true;
                    int workRev = action == "add" ? (head == null ? 1 : head.Rev + 1) : have > 0 ? have : head.Rev;
                    var type = action == "add" ? TypeOf(File.ReadAllBytes(local)) : head.Type;
                    if (opts.Has("n"))
                    {
                        Info(file + "#" + workRev + " - opened for " + action,
                            Rec("depotFile", file, "clientFile", local, "workRev", workRev, "action", action, "type", type));
                        continue;
                    }
                    Open(file, action, change, workRev, type);
                    if (action == "edit" && have == 0)
                        db.HaveOf(client.Name)[file] = head.Rev;
                }
                if (!any)
                    Warn(arg.Original + " - no file(s) to reconcile.");
            }
        }

        #endregion
    }

    /// <summary>
    /// Command flags: "-x value" for the flags that take a value, "-xyz" switches otherwise; the
    /// first word that is not a flag starts the file arguments.
    /// </summary>
    public class Opts
    {
        public Dictionary<string, string> Flags = new Dictionary<string, string>();
        public List<string> Files = new List<string>();

        public static Opts Parse(List<string> args, string valueFlags)
        {
            var takesValue = valueFlags.Split(' ');
            var opts = new Opts();
            int i = 0;
            // A value must be a separate word, so "-m1" becomes a switch named "m1" and its limit
            // is ignored, whereas p4 also accepts a value joined to its flag, as in "p4 changes
            // -m1".
            for (; i < args.Count && args[i].Length > 1 && args[i][0] == '-'; i++)
            {
                var name = args[i].Substring(1);
                if (takesValue.Contains(name) && i + 1 < args.Count)
                    opts.Flags[name] = args[++i];
                else
                    opts.Flags[name] = null;
            }
            opts.Files.AddRange(args.Skip(i));
            return opts;
        }

        public bool Has(string flag)
        {
            return Flags.ContainsKey(flag);
        }

        public string Value(string flag)
        {
            string value;
            return Flags.TryGetValue(flag, out value) ? value : null;
        }
    }

    /// <summary>
    /// Line differences in the "normal" diff format ("2c2", "< old", "---", "> new").
    /// </summary>
    public static class Diff
    {
        public static List<string> Normal(string[] a, string[] b)
        {
            // Longest common subsequence over the lines between the common head and tail.
            int start = 0;
            while (start < a.Length && start < b.Length && a[start] == b[start])
                start++;
            int endA = a.Length, endB = b.Length;
            while (endA > start && endB > start && a[endA - 1] == b[endB - 1])
            {
                endA--;
                endB--;
            }
            int n = endA - start, m = endB - start;
            var lcs = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
                for (int j = m - 1; j >= 0; j--)
                    lcs[i, j] = a[start + i] == b[start + j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

            var output = new List<string>();
            int x = 0, y = 0;
            while (x < n || y < m)
            {
                if (x < n && y < m && a[start + x] == b[start + y])
                {
                    x++;
                    y++;
                    continue;
                }
                int x0 = x, y0 = y;
                while ((x < n || y < m) && !(x < n && y < m && a[start + x] == b[start + y]))
                {
                    if (y >= m || (x < n && lcs[x + 1, y] >= lcs[x, y + 1]))
                        x++;
                    else
                        y++;
                }
                int la = start + x0, lb = start + y0;
                string rangeA = Range(la + 1, start + x), rangeB = Range(lb + 1, start + y);
                if (x > x0 && y > y0)
                    output.Add(rangeA + "c" + rangeB);
                else if (x > x0)
                    output.Add(rangeA + "d" + lb);
                else
                    output.Add(la + "a" + rangeB);
                for (int i = x0; i < x; i++)
                    output.Add("< " + a[start + i]);
                if (x > x0 && y > y0)
                    output.Add("---");
                for (int j = y0; j < y; j++)
                    output.Add("> " + b[start + j]);
            }
            return output;
        }

        private static string Range(int from, int to)
        {
            return from == to ? from.ToString() : from + "," + to;
        }
    }
}
