/*
 * Keeps a list of projects backed by an XML file whose root element holds one child element per
 * project, each wrapped in an audProjectEntry. The constructor either loads the file or builds a
 * new root with one default project. CreateProject and DuplicateProject append to both the XML and
 * the in-memory list. RemeberProject reorders only the XML, so afterwards the two orders can
 * differ. Nothing reaches disk until Save is called.
 */
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace rage
{
    public class audProjectList
    {
        public audProjectList(string filename)
        {
            m_Projects = new List<audProjectEntry>();

            m_Document = new XmlDocument();
            m_DocumentPath = filename;

            string directory = Path.GetDirectoryName( filename );
            // Creating the folder now lets a later Save write to this path; a bare file name has
            // an empty directory part and skips this.
            if( !string.IsNullOrEmpty( directory ) && !Directory.Exists( directory ) )
            {
                Directory.CreateDirectory( directory );
            }

            // create a default project list if we haven't got one
            if( !File.Exists( filename ) )
            {
                // The root must exist first, because CreateProject appends to DocumentElement.
                m_Document.AppendChild( m_Document.CreateElement( "Projects" ) );
                CreateProject();
            }
            else
            {
                m_Document.Load( filename );

                // add all child nodes to our list
                XmlNode parentNode = m_Document.DocumentElement;
                // Every child of the root becomes an entry, whatever its element name.
                foreach( XmlNode childNode in parentNode.ChildNodes )
                {
                    Projects.Add( new audProjectEntry( childNode ) );
                }
            }

        }

        public List<audProjectEntry> Projects
        {
            get
            {
                return m_Projects;
            }
        }

        public void RemeberProject(string name)
        {
            // With zero or one project there is nothing to reorder.
            if (m_Document.DocumentElement.ChildNodes.Count > 1)
            {
                XmlNode projectInfoNode = null;
                foreach(XmlNode projectNode in m_Document.DocumentElement.ChildNodes)
                {
                    // The name match ignores case.
                    if (string.Compare(projectNode.Attributes["name"].Value, name, true) == 0)
                    {
                        projectInfoNode = projectNode;
                        break;
                    }
                }

                if (projectInfoNode != null)
                {
                    m_Document.DocumentElement.RemoveChild(projectInfoNode);
                    // After removal, index 0 is the first remaining child, so for A, B, C
                    // remembering C gives C, A, B.
                    m_Document.DocumentElement.InsertBefore(projectInfoNode, m_Document.DocumentElement.ChildNodes[0]);
                }
            }
        }

        public audProjectEntry CreateProject()
        {
            XmlElement element = m_Document.CreateElement( "Project" );

            // create a uniquely named project
            string projectName = string.Format( "New Project" );
            int count = 2;
            // Names are compared ignoring case; if "New Project" and "New Project2" exist, the
            // loop tries "New Project2", then settles on "New Project3".
            while( ProjectNameExists( projectName ) )
            {
                projectName = string.Format( "New Project{0}", count );
                ++count;
            }

            // make sure we save something by default so it won't get discarded
            element.SetAttribute( "name", projectName );

            m_Document.DocumentElement.AppendChild( element );

            audProjectEntry entry = new audProjectEntry( element );
            Projects.Add( entry );
            return entry;
        }

        public audProjectEntry DuplicateProject( audProjectEntry projectEntry )
        {
            XmlElement element = m_Document.CreateElement("Project");

            // create a uniquely named project
            string projectName = string.Format("New Project");
            int count = 2;
            while (ProjectNameExists(projectName))
            {
                projectName = string.Format("New Project{0}", count);
                ++count;
            }

            // This replaces the element made above with a deep copy of the source, so its other
            // attributes and children carry over and only the name is overwritten.
            element = (XmlElement)projectEntry.Node.Clone();
            element.SetAttribute("name", projectName);

            m_Document.DocumentElement.AppendChild(element);

            audProjectEntry entry = new audProjectEntry(element);

            // The copy starts with these two values empty while keeping the source's other
            // settings.
            entry.DepotRoot = string.Empty;
            entry.ProjectSettings = string.Empty;

            Projects.Add(entry);
            return entry;
        }

        private bool ProjectNameExists( string projectName )
        {
            if( m_Document.DocumentElement.ChildNodes.Count > 0  )
            {
                XmlNode parentNode = m_Document.DocumentElement;
                foreach( XmlNode childNode in parentNode.ChildNodes )
                {
                    // Children without a name attribute are skipped rather than matched.
                    if( childNode.Attributes[ "name" ] != null && string.Compare( childNode.Attributes[ "name" ].Value, projectName, true ) == 0 )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Save()
        {
            // Writes to the path given to the constructor, replacing any existing file.
            m_Document.Save( m_DocumentPath );
        }
        
        private XmlDocument m_Document;
        private string m_DocumentPath;
        private List<audProjectEntry> m_Projects;
    }
}
