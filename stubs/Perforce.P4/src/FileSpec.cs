// Stand-in for Perforce's .NET API (namespace Perforce.P4): file specs, the three kinds of path
// (depot, workspace, local) with Perforce's escaping of @ # * %, and revisions.
using System.Collections.Generic;
using System.Linq;

namespace Perforce.P4
{
    public abstract class PathSpec
    {
        protected PathSpec(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>Turns %40 %23 %2A %25 back into @ # * %.</summary>
        public static string UnescapePath(string path)
        {
            return path == null ? null : path.Replace("%40", "@").Replace("%23", "#").Replace("%2A", "*").Replace("%2a", "*").Replace("%25", "%");
        }

        public static string EscapePath(string path)
        {
            return path == null ? null : path.Replace("%", "%25").Replace("@", "%40").Replace("#", "%23").Replace("*", "%2A");
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public class DepotPath : PathSpec
    {
        public DepotPath(string path) : base(path) { }
    }

    public class ClientPath : PathSpec
    {
        public ClientPath(string path) : base(path) { }
    }

    public class LocalPath : PathSpec
    {
        public LocalPath(string path) : base(path) { }
    }

    public abstract class VersionSpec
    {
    }

    /// <summary>A file revision ("#3"); -1 names none.</summary>
    public class Revision : VersionSpec
    {
        public Revision(int rev)
        {
            Rev = rev;
        }

        public int Rev { get; private set; }

        public override string ToString()
        {
            return Rev < 0 ? string.Empty : "#" + Rev;
        }
    }

    public class FileSpec
    {
        public FileSpec(DepotPath depotPath, ClientPath clientPath, LocalPath localPath, VersionSpec version)
        {
            DepotPath = depotPath;
            ClientPath = clientPath;
            LocalPath = localPath;
            Version = version;
        }

        public DepotPath DepotPath { get; set; }
        public ClientPath ClientPath { get; set; }
        public LocalPath LocalPath { get; set; }
        public VersionSpec Version { get; set; }

        /// <summary>The spec's path (depot, else workspace, else local) with its version.</summary>
        public override string ToString()
        {
            return Path() + (Version == null ? string.Empty : Version.ToString());
        }

        public static string[] ToStrings(IList<FileSpec> specs)
        {
            return specs == null ? null : specs.Select(s => s.ToString()).ToArray();
        }

        /// <summary>As ToStrings, with @ # * % in the paths escaped.</summary>
        public static string[] ToEscapedStrings(IList<FileSpec> specs)
        {
            return specs == null ? null : specs.Select(s => PathSpec.EscapePath(s.Path()) + (s.Version == null ? string.Empty : s.Version.ToString())).ToArray();
        }

        private string Path()
        {
            PathSpec path = (PathSpec)DepotPath ?? (PathSpec)ClientPath ?? LocalPath;
            return path == null ? string.Empty : path.Path;
        }
    }
}
