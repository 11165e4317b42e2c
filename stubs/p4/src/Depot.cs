// Stand-in for a Perforce server's database: the depot kept in a local folder (the P4PORT
// setting names it). <folder>/db.txt holds counters, changelists, revisions, workspaces, users,
// have lists and opened files as tab-separated lines; <folder>/archive/<digest> holds each
// revision's content. Also reads the P4PORT/P4CLIENT/P4USER settings like the p4 client does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace P4Stub
{
    /// <summary>
    /// Connection settings: command-line flags, then environment variables, then the file that
    /// "p4 set" writes ($P4ENVIRO, default ~/.p4enviro, lines NAME=value).
    /// </summary>
    public class P4Settings
    {
        public string Port;
        public string Client;
        public string User;
        public string Cwd;

        /// <summary>
        /// On Windows the p4 client keeps "p4 set" values in the registry, but this stub reads and
        /// writes only this file, on every platform.
        /// </summary>
        public static string EnviroPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("P4ENVIRO")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".p4enviro");
            }
        }

        public static Dictionary<string, string> ReadEnviro()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(EnviroPath))
            {
                foreach (var line in File.ReadAllLines(EnviroPath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
            return values;
        }

        /// <summary>Stores NAME=value in the settings file; an empty value removes the name.</summary>
        public static void WriteEnviro(string name, string value)
        {
            var values = ReadEnviro();
            values.Remove(name);
            if (!string.IsNullOrEmpty(value))
                values[name] = value;
            File.WriteAllLines(EnviroPath, values.Select(kv => kv.Key + "=" + kv.Value).ToArray());
        }

        /// <summary>The value of a setting and where it comes from ("environment" or "set").</summary>
        public static string Get(string name, out string origin)
        {
            origin = "environment";
            var value = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrEmpty(value))
                return value;
            origin = "set";
            ReadEnviro().TryGetValue(name, out value);
            return value;
        }

        public static string Get(string name)
        {
            string origin;
            return Get(name, out origin);
        }

        /// <summary>
        /// An unset P4PORT leaves Port null here, whereas the p4 client falls back to
        /// perforce:1666. P4CONFIG files are not read either, though in p4 their values override
        /// the environment.
        /// </summary>
        public static P4Settings Load()
        {
            return new P4Settings
            {
                Port = Get("P4PORT"),
                Client = Get("P4CLIENT") ?? Environment.MachineName,
                User = Get("P4USER") ?? Environment.UserName,
                Cwd = Environment.CurrentDirectory
            };
        }
    }

    public class FileRev
    {
        public string DepotFile;
        public int Rev;
        public string Action;
        public int Change;
        public string Type;
        public long Time;
        public long Size;
        public string Digest;
    }

    public class ChangeRec
    {
        public int Number;
        public string Status;
        public string User;
        public string Client;
        public long Time;
        public string Description;
    }

    public class ClientRec
    {
        public string Name;
        public string Root;
        /// <summary>View lines as (depot prefix, path under the root), "..." taken off both.</summary>
        public List<string[]> View = new List<string[]>();
    }

    public class OpenRec
    {
        public string Client;
        public string DepotFile;
        public int Change;
        public string Action;
        public string Type;
        public string User;
        public int WorkRev;
        public bool Locked;
        public string FromFile;
        public int FromRev;
        public bool Unresolved;
    }

    public class UserRec
    {
        public string Name;
        public string Email;
    }

    /// <summary>
    /// The whole database, loaded and saved under a lock file for each command.
    /// </summary>
    public class DepotDb
    {
        /// <summary>
        /// The dictionaries keyed by depot path, workspace name or user name compare
        /// case-insensitively, as a Perforce server in Windows case mode does. A server in its
        /// default Unix mode treats case as significant.
        /// </summary>
        private static readonly StringComparer Cmp = StringComparer.OrdinalIgnoreCase;

        public int Counter;
        public Dictionary<int, ChangeRec> Changes = new Dictionary<int, ChangeRec>();
        public Dictionary<string, List<FileRev>> Files = new Dictionary<string, List<FileRev>>(Cmp);
        public Dictionary<string, ClientRec> Clients = new Dictionary<string, ClientRec>(Cmp);
        public Dictionary<string, UserRec> Users = new Dictionary<string, UserRec>(Cmp);
        /// <summary>Client name, then depot file, to the revision the workspace holds.</summary>
        public Dictionary<string, Dictionary<string, int>> Have = new Dictionary<string, Dictionary<string, int>>(Cmp);
        public List<OpenRec> Opened = new List<OpenRec>();

        public string Folder { get; private set; }

        public static DepotDb Load(string folder)
        {
            var db = new DepotDb { Folder = folder };
            var path = Path.Combine(folder, "db.txt");
            if (!File.Exists(path))
                return db;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var f = line.Split('\t').Select(Unescape).ToArray();
                switch (f[0])
                {
                    case "counter":
                        db.Counter = int.Parse(f[1]);
                        break;
                    case "change":
                        db.Changes[int.Parse(f[1])] = new ChangeRec { Number = int.Parse(f[1]), Status = f[2], User = f[3], Client = f[4], Time = long.Parse(f[5]), Description = f[6] };
                        break;
                    case "rev":
                        db.RevsOf(f[1]).Add(new FileRev { DepotFile = f[1], Rev = int.Parse(f[2]), Action = f[3], Change = int.Parse(f[4]), Type = f[5], Time = long.Parse(f[6]), Size = long.Parse(f[7]), Digest = f[8] });
                        break;
                    case "client":
                        db.Clients[f[1]] = new ClientRec { Name = f[1], Root = f[2] };
                        break;
                    case "view":
                        db.Clients[f[1]].View.Add(new[] { f[2], f[3] });
                        break;
                    case "user":
                        db.Users[f[1]] = new UserRec { Name = f[1], Email = f[2] };
                        break;
                    case "have":
                        db.HaveOf(f[1])[f[2]] = int.Parse(f[3]);
                        break;
                    case "open":
                        db.Opened.Add(new OpenRec { Client = f[1], DepotFile = f[2], Change = int.Parse(f[3]), Action = f[4], Type = f[5], User = f[6], WorkRev = int.Parse(f[7]), Locked = f[8] == "1", FromFile = f[9], FromRev = int.Parse(f[10]), Unresolved = f[11] == "1" });
                        break;
                }
            }
            return db;
        }

        public void Save()
        {
            var lines = new List<string> { Line("counter", Counter) };
            lines.AddRange(Changes.Values.OrderBy(c => c.Number).Select(c => Line("change", c.Number, c.Status, c.User, c.Client, c.Time, c.Description)));
            foreach (var revs in Files.Values)
                lines.AddRange(revs.Select(r => Line("rev", r.DepotFile, r.Rev, r.Action, r.Change, r.Type, r.Time, r.Size, r.Digest)));
            foreach (var c in Clients.Values)
            {
                lines.Add(Line("client", c.Name, c.Root));
                lines.AddRange(c.View.Select(v => Line("view", c.Name, v[0], v[1])));
            }
            lines.AddRange(Users.Values.Select(u => Line("user", u.Name, u.Email)));
            foreach (var h in Have)
                lines.AddRange(h.Value.Select(kv => Line("have", h.Key, kv.Key, kv.Value)));
            lines.AddRange(Opened.Select(o => Line("open", o.Client, o.DepotFile, o.Change, o.Action, o.Type, o.User, o.WorkRev, o.Locked ? 1 : 0, o.FromFile, o.FromRev, o.Unresolved ? 1 : 0)));
            var path = Path.Combine(Folder, "db.txt");
            File.WriteAllLines(path + ".new", lines.ToArray(), new UTF8Encoding(false));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(path + ".new", path);
        }

        public List<FileRev> RevsOf(string depotFile)
        {
            List<FileRev> revs;
            if (!Files.TryGetValue(depotFile, out revs))
                Files[depotFile] = revs = new List<FileRev>();
            return revs;
        }

        public FileRev Head(string depotFile)
        {
            List<FileRev> revs;
            return Files.TryGetValue(depotFile, out revs) && revs.Count > 0 ? revs[revs.Count - 1] : null;
        }

        public Dictionary<string, int> HaveOf(string client)
        {
            Dictionary<string, int> have;
            if (!Have.TryGetValue(client, out have))
                Have[client] = have = new Dictionary<string, int>(Cmp);
            return have;
        }

        public string ArchivePath(string digest)
        {
            return Path.Combine(Folder, "archive", digest);
        }

        public byte[] Content(FileRev rev)
        {
            return rev == null || rev.Action == "delete" ? null : File.ReadAllBytes(ArchivePath(rev.Digest));
        }

        /// <summary>Stores content in the archive and returns its digest (MD5, upper-case hex).</summary>
        public string Store(byte[] content)
        {
            var digest = Digest(content);
            var path = ArchivePath(digest);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
            }
            return digest;
        }

        public static string Digest(byte[] content)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", "");
        }

        /// <summary>
        /// Runs the action while holding the depot's lock file (created exclusively, so other
        /// processes wait; one left behind for a minute by a killed process is taken over).
        /// </summary>
        public static T Locked<T>(string folder, Func<T> action)
        {
            var lockPath = Path.Combine(folder, "db.lock");
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write).Dispose();
                    break;
                }
                catch (IOException) when (attempt < 6000)
                {
                    var written = File.GetLastWriteTimeUtc(lockPath);
                    if (written.Year > 1601 && DateTime.UtcNow - written > TimeSpan.FromMinutes(1))
                        File.Delete(lockPath);
                    Thread.Sleep(10);
                }
            }
            try
            {
                return action();
            }
            finally
            {
                File.Delete(lockPath);
            }
        }

        private static string Line(params object[] fields)
        {
            return string.Join("\t", fields.Select(f => Escape(Convert.ToString(f, System.Globalization.CultureInfo.InvariantCulture))));
        }

        private static string Escape(string s)
        {
            return (s ?? string.Empty).Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
