// Stand-in for LORVIVIO.Interop.Bugstar.BugstarConnection (maker's bug tracker client, not
// available). The tracker is a local folder, named by the REST service Uri, which must be a file:
// URI (e.g. file:///srv/bugstar); network addresses are refused. Layout:
//   <folder>/<projectId>/Project.xml   <Project><Team id name/><Group id name/>
//                                      <User id username/><Mission id missionId/></Project>
//   <folder>/<projectId>/Bugs/<bugId>.xml   one serialized Bug each (see Bug.cs)
using System;
using System.IO;

namespace LORVIVIO.Interop.Bugstar
{
    public class BugstarConnection
    {
        public string Folder { get; private set; }
        public string UserName { get; private set; }

        public BugstarConnection(Uri restService, Uri attachmentService)
        {
            if (!restService.IsFile)
            {
                throw new NotSupportedException("The tracker stand-in only serves a local folder (file: URI), not " + restService);
            }
            Folder = restService.LocalPath;
        }

        /// <summary>
        /// Throws when the tracker folder does not exist.
        /// </summary>
        public void Login(string userName, string password, string host)
        {
            if (!Directory.Exists(Folder))
            {
                throw new DirectoryNotFoundException("No tracker folder at " + Folder);
            }
            UserName = userName;
        }

        public bool IsValidConnection()
        {
            return UserName != null && Directory.Exists(Folder);
        }
    }
}
