/*
 * Plain structs for one changelist's number, comment and header text, and for its files, each with
 * a path, an operation and a revision.
 */
namespace CommitWatcher.Data
{
    public class P4ChangeList
    {
        public struct ChangeListFile
        {
            public string File;
            public string Operation;
            public int Revision;
        }

        public struct ChangeList
        {
            public string ChangeListNumber;
            public string Comment;
            public ChangeListFile[] Files;
            public string Header;
        }
    }
}
