// Stand-in for LORVIVIO.Interop.Bugstar.BugstarHelper (maker's bug tracker client, not
// available): edits a bug file of the local tracker folder. Each call returns false when the bug
// does not exist or the change is not allowed.
using System.Collections.Generic;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
    public static class BugstarHelper
    {
        public static bool AddComment(BugstarConnection connection, Project project, uint bugId, string comment)
        {
            var bug = Bug.GetBugById(connection, project, bugId);
            if (bug == null)
            {
                return false;
            }
            bug.Comments.Add(comment);
            bug.Save(connection);
            return true;
        }

        /// <summary>
        /// Fields: developer, tester, reviewer (user ids), summary, description.
        /// </summary>
        public static bool EditBugData(BugstarConnection connection, Project project, uint bugId, string field, string value, bool sendEmail)
        {
            var bug = Bug.GetBugById(connection, project, bugId);
            if (bug == null)
            {
                return false;
            }
            switch (field)
            {
                case "developer": bug.DeveloperId = uint.Parse(value); break;
                case "tester": bug.TesterId = uint.Parse(value); break;
                case "reviewer": bug.ReviewerId = uint.Parse(value); break;
                case "summary": bug.Summary = value; break;
                case "description": bug.Description = value; break;
                default: return false;
            }
            bug.Save(connection);
            return true;
        }

        public static bool AddChangelists(BugstarConnection connection, Project project, uint bugId, List<uint> changelists, bool sendEmail)
        {
            var bug = Bug.GetBugById(connection, project, bugId);
            if (bug == null)
            {
                return false;
            }
            bug.Changelists.AddRange(changelists);
            bug.Save(connection);
            return true;
        }

        /// <summary>
        /// Fix closes a bug of the Simple workflow and resolves the others; Waive waives it. Closed
        /// and waived bugs take no action.
        /// </summary>
        public static bool PerformBugAction(BugstarConnection connection, Project project, uint bugId, BugAction action)
        {
            var bug = Bug.GetBugById(connection, project, bugId);
            if (bug == null || bug.State == BugState.Closed || bug.State == BugState.Waived)
            {
                return false;
            }
            if (action == BugAction.Waive)
                bug.State = BugState.Waived;
            else
                bug.State = bug.Workflow == Workflow.Simple ? BugState.Closed : BugState.Resolved;
            bug.Save(connection);
            return true;
        }
    }
}
