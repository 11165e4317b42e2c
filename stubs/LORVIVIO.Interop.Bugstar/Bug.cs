// Stand-in for LORVIVIO.Interop.Bugstar.Bug and BugBuilder (maker's bug tracker client, not
// available). A bug is stored as <tracker folder>/<projectId>/Bugs/<Id>.xml through XmlSerializer:
// the fields it was built with, then its id, project, comments and changelists.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
    public class Bug : BugBuilder
    {
        public uint Id { get; set; }
        public uint ProjectId { get; set; }
        public List<string> Comments { get; set; } = new List<string>();
        public List<uint> Changelists { get; set; } = new List<uint>();

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Bug));

        public Bug() : base(null)
        {
        }

        internal static string BugsFolder(BugstarConnection connection, uint projectId)
        {
            return Path.Combine(connection.Folder, projectId.ToString(), "Bugs");
        }

        /// <summary>
        /// Null when the project has no bug with that id.
        /// </summary>
        internal static Bug GetBugById(BugstarConnection connection, Project project, uint id)
        {
            var path = Path.Combine(BugsFolder(connection, project.Id), id + ".xml");
            if (!File.Exists(path))
            {
                return null;
            }
            using (var stream = File.OpenRead(path))
            {
                return (Bug)Serializer.Deserialize(stream);
            }
        }

        internal void Save(BugstarConnection connection)
        {
            using (var stream = File.Create(Path.Combine(BugsFolder(connection, ProjectId), Id + ".xml")))
            {
                Serializer.Serialize(stream, this);
            }
        }
    }

    public class BugBuilder
    {
        private readonly Project project;

        public string Summary { get; set; }
        public string Description { get; set; }
        public uint DeveloperId { get; set; }
        public uint TesterId { get; set; }
        public uint ReviewerId { get; set; }
        public List<uint> CCList { get; set; } = new List<uint>();
        public BugState State { get; set; }
        public BugCategory Category { get; set; }
        public float EstimatedTime { get; set; }
        public uint MissionId { get; set; }
        public Workflow Workflow { get; set; }
        public bool SendEmail { get; set; }
        public List<string> Tags { get; set; } = new List<string>();

        public BugBuilder(Project project)
        {
            this.project = project;
        }

        /// <summary>
        /// Files the bug under the next free id of the project.
        /// </summary>
        public Bug ToBug(BugstarConnection connection)
        {
            var folder = Bug.BugsFolder(connection, project.Id);
            Directory.CreateDirectory(folder);
            uint id = Directory.GetFiles(folder, "*.xml").Select(f => uint.TryParse(Path.GetFileNameWithoutExtension(f), out uint n) ? n : 0).DefaultIfEmpty(0u).Max() + 1;
            var bug = new Bug { Id = id, ProjectId = project.Id };
            foreach (var property in typeof(BugBuilder).GetProperties())
            {
                property.SetValue(bug, property.GetValue(this));
            }
            bug.Save(connection);
            return bug;
        }
    }
}
