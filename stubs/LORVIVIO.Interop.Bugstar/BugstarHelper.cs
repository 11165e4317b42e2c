// Stand-in for LORVIVIO.Interop.Bugstar.BugstarHelper (maker's bug tracker client, not
// available): edits a bug file of the local tracker folder. Each call returns false when the bug
// does not exist or the change is not allowed.
using System;
using System.Collections.Generic;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
    public static class BugstarHelper
    {
        public static bool AddComment(BugstarConnection connection, Project project, uint bugId, string comment)
        {
            return Edit(connection, project, bugId, bug => { bug.Comments.Add(comment); return true; });
        }

        /// <summary>
        /// Only the developer field (a user id) is edited.
        /// </summary>
        public static bool EditBugData(BugstarConnection connection, Project project, uint bugId, string field, string value, bool sendEmail)
        {
            return field == "developer" && Edit(connection, project, bugId, bug => { bug.DeveloperId = uint.Parse(value); return true; });
        }

        public static bool AddChangelists(BugstarConnection connection, Project project, uint bugId, List<uint> changelists, bool sendEmail)
        {
            return Edit(connection, project, bugId, bug => { bug.Changelists.AddRange(changelists); return true; });
        }

        /// <summary>
        /// Fix closes a bug of the Simple workflow and resolves the others; Waive waives it. Closed
        /// and waived bugs take no action.
        /// </summary>
        public static bool PerformBugAction(BugstarConnection connection, Project project, uint bugId, BugAction action)
        {
            return Edit(connection, project, bugId, bug =>
            {
                if (bug.State == BugState.Closed || bug.State == BugState.Waived)
                    return false;
                if (action == BugAction.Waive)
                    bug.State = BugState.Waived;
                else
                    bug.State = bug.Workflow == Workflow.Simple ? BugState.Closed : BugState.Resolved;
                return true;
            });
        }

        /// <summary>
        /// Loads the bug, applies the change and saves the bug when the change returns true.
        /// </summary>
        private static bool Edit(BugstarConnection connection, Project project, uint bugId, Func<Bug, bool> change)
        {
            var bug = Bug.GetBugById(connection, project, bugId);
            if (bug == null || !change(bug))
            {
                return false;
            }
            bug.Save(connection);
            return true;
        }
    }
}
