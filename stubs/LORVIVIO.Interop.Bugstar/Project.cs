// Stand-in for LORVIVIO.Interop.Bugstar.Organisation.Project, Team, Group and User and
// LORVIVIO.Interop.Bugstar.Game.Mission (maker's bug tracker client, not available): read from
// <tracker folder>/<projectId>/Project.xml (layout in BugstarConnection.cs).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Interop.Bugstar.Game;

namespace LORVIVIO.Interop.Bugstar.Organisation
{
    public class Team
    {
        public uint Id { get; set; }
        public string Name { get; set; }
    }

    public class Group
    {
        public uint Id { get; set; }
        public string Name { get; set; }
    }

    public class User
    {
        public uint Id { get; set; }
        public string UserName { get; set; }
    }

    public class Project
    {
        private XElement root;

        public uint Id { get; private set; }
        public Mission[] Missions { get; private set; }

        /// <summary>
        /// Throws when the tracker folder holds no such project.
        /// </summary>
        public static Project GetProjectById(BugstarConnection connection, uint id)
        {
            var root = XDocument.Load(Path.Combine(connection.Folder, id.ToString(), "Project.xml")).Root;
            return new Project
            {
                root = root,
                Id = id,
                Missions = root.Elements("Mission").Select(m => new Mission { Id = (uint)m.Attribute("id"), MissionId = (string)m.Attribute("missionId") }).ToArray()
            };
        }

        public List<Team> GetTeamsList()
        {
            return root.Elements("Team").Select(e => new Team { Id = (uint)e.Attribute("id"), Name = (string)e.Attribute("name") }).ToList();
        }

        public List<Group> GetDefaultsGroupsList()
        {
            return root.Elements("Group").Select(e => new Group { Id = (uint)e.Attribute("id"), Name = (string)e.Attribute("name") }).ToList();
        }

        public List<User> GetUsersList()
        {
            return root.Elements("User").Select(e => new User { Id = (uint)e.Attribute("id"), UserName = (string)e.Attribute("username") }).ToList();
        }
    }
}

namespace LORVIVIO.Interop.Bugstar.Game
{
    public class Mission
    {
        public uint Id { get; set; }
        public string MissionId { get; set; }
    }
}
