/*
 * Wraps the bug tracker session used by the importer. ConnectToBugstar logs in, loads the project,
 * caches a name-to-id map of teams, groups and users plus the mission list, and must run before
 * any other call. Bugs are built from explicit fields or from a BugTemplate, with names turned
 * into ids through the cached map. Later calls add comments, change the owner, attach a changelist
 * and fix, or waive by id. Only AddCommentToBug reconnects when the session has lapsed.
 */
using System;
using LORVIVIO.Interop.Bugstar.Organisation;
using System.Linq;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Game;
using System.Collections.Generic;

namespace WaveImportLib
{
	public class BugStarConnection
	{
		private BugstarConnection bugstarConnection;
		private Dictionary<string, uint> usernameToId;
		private Project project;
		private WaveImportSettings.BugstarSettings settings;
		public Mission[] MissionList { get; set; }

		public static readonly Uri RestAttachment = new Uri("https://attachments.tracker.example:8443/AttachmentService-1.0");

		public void ConnectToBugstar(WaveImportSettings.BugstarSettings bugstarSettings)
		{
			// The settings are kept so AddCommentToBug can log in again with them.
			settings = bugstarSettings;
			Uri restServiceUri = new Uri(settings.RestService);

			bugstarConnection = new BugstarConnection(restServiceUri, RestAttachment);

			try
			{
				bugstarConnection.Login(settings.UserName, settings.Password, settings.Host);
			}
			catch (Exception e)
			{
				throw new Exception("Could not log into bugstar", e);
			}

			project = Project.GetProjectById(bugstarConnection, settings.Project);
			var teamsList = project.GetTeamsList();
			var groupList = project.GetDefaultsGroupsList();
			var userList = project.GetUsersList();

			// Teams, then groups, then users are written under their names with exact-case keys,
			// so a user with the same name as a team or group replaces its id.
			usernameToId = new Dictionary<string, uint>();

			foreach (var team in teamsList)
			{
				usernameToId[team.Name] = team.Id;
			}

			foreach (var group in groupList)
			{
				usernameToId[group.Name] = group.Id;
			}

			foreach (var user in userList)
			{
				usernameToId[user.UserName] = user.Id;
			}

			MissionList = project.Missions;
		}

		public void DisconnectFromBugstar()
		{
			bugstarConnection = null;
		}

		/// <summary>
		/// To set the estimation time for a bug, pleasesupply a non-negative parameter.
		/// </summary>
		/// <param name="estimatedTime">The unit of time is measured by hour.</param>
        public Bug CreateBug(string owner, string qaOwner, string reviewer, List<string> ccList, string summary,
			                 string description, List<string> tags, float estimatedTime, string category, string missionId, string workflow, string state = null)
		{
			BugCategory bugCategory = BugCategory.Development;
			if (!string.IsNullOrEmpty(category))
			{
				// Parsing ignores case; if the text matches no member, TryParse leaves the enum's
				// default value rather than Development, and the state below behaves the same way.
				Enum.TryParse(category, true, out bugCategory);
			}

			BugState bugState = BugState.Open;
			if (!string.IsNullOrEmpty(state))
			{
				Enum.TryParse(state, true, out bugState);
			}

			Workflow bugWorkflow = Workflow.RequiresBuild;
			// Matching is exact and case-sensitive; any other value, including null, keeps
			// RequiresBuild.
			switch (workflow)
			{
				case "Simple":
					bugWorkflow = Workflow.Simple;
					break;
				case "RequiresBuild":
					bugWorkflow = Workflow.RequiresBuild;
					break;
				case "RequiresVerification":
					bugWorkflow = Workflow.RequiresVerification;
					break;
				default:
					break;
			}

			// Owner and QA owner must resolve or GetUserIdFromName throws; an empty reviewer
			// becomes id 0, and every CC name must also resolve.
			uint bugOwner = GetUserIdFromName(owner);
			uint bugQaOwner = GetUserIdFromName(qaOwner);
			uint bugReviewer = string.IsNullOrEmpty(reviewer) ? 0 : GetUserIdFromName(reviewer);
			var bugccList = ccList.Select(GetUserIdFromName).ToList();
			// An unknown or null mission id leaves the mission at 0.
			var bugMission = MissionList.FirstOrDefault(p => p.MissionId.Equals(missionId, StringComparison.CurrentCultureIgnoreCase));
			uint bugMissionId = 0;
			if (bugMission != null)
			{
				bugMissionId = bugMission.Id;
			}
			BugBuilder bugBuilder = new BugBuilder(project);
			bugBuilder.Summary = summary;
			bugBuilder.CCList = bugccList;
			bugBuilder.Description = description;
			bugBuilder.DeveloperId = bugOwner;
			bugBuilder.TesterId = bugQaOwner;
			bugBuilder.ReviewerId = bugReviewer;
			bugBuilder.State = bugState;
			bugBuilder.Category = bugCategory;
			bugBuilder.EstimatedTime = estimatedTime;
			bugBuilder.MissionId = bugMissionId;
			bugBuilder.Workflow = bugWorkflow;
			bugBuilder.SendEmail = false;
			bugBuilder.MissionId = bugMissionId;

			bugBuilder.Tags.AddRange(tags);

			return bugBuilder.ToBug(bugstarConnection);
		}

        public Bug CreateBug(BugTemplate bugTemplate, string summary, string description)
        {
            // The template's BugPriority text fills the category parameter, and its CC and tag
            // arrays are copied to lists.
            return CreateBug(bugTemplate.Owner, bugTemplate.QaOwner, bugTemplate.Reviewer,
			                 bugTemplate.CcList.ToList(), summary, description, bugTemplate.Tags.ToList(), bugTemplate.EstimatedTime,
			                 bugTemplate.BugPriority, bugTemplate.MissionId, bugTemplate.Workflow, bugTemplate.State);
        }

		public void AddCommentToBug(uint bugId, string commentText)
		{
			// Needs a prior ConnectToBugstar, since reconnecting reuses its stored settings; a
			// false result from the helper becomes an exception naming the comment and bug.
			if (!bugstarConnection.IsValidConnection())
			{
				ConnectToBugstar(settings);
			}

			if (!BugstarHelper.AddComment(bugstarConnection, project, bugId, commentText))
			{
				throw new Exception("Failed to add comment to bug. Comment: " + commentText + " Bug ID: " + bugId);
			}
		}

		/// <summary>
		/// Change the bug owner
		/// </summary>
		public bool ChangeBugOwner(uint bugId, string newOwner)
		{
			var bugOwner = GetUserIdFromName(newOwner);
			// The owner is set through the developer field, with the resolved id passed as text.
			return BugstarHelper.EditBugData(bugstarConnection, project, bugId, "developer", bugOwner.ToString(), false);
		}

		public bool ResolveBug(uint bugId, uint changelistNumber)
		{
			var changeLists = new List<uint>();
			changeLists.Add(changelistNumber);

			// The changelist is attached before the fix action, and only the fix action's result
			// is returned.
			BugstarHelper.AddChangelists(bugstarConnection, project, bugId, changeLists, false);
			return BugstarHelper.PerformBugAction(bugstarConnection, project, bugId, BugAction.Fix);
		}

		public void WaiveBug(uint bugId)
		{
			BugstarHelper.PerformBugAction(bugstarConnection, project, bugId, BugAction.Waive);
		}

		private uint GetUserIdFromName(string name)
		{
			// Lookup ignores case and takes the first matching key, so "Audio Team" finds a key
			// stored as "audio team". A null, empty or unknown name matches nothing and throws.
			var foundUsernameMatch = usernameToId.Keys.FirstOrDefault(key => key.Equals(name, StringComparison.InvariantCultureIgnoreCase));
			if (String.IsNullOrEmpty(foundUsernameMatch))
			{
				throw new Exception(String.Format("No user/group with name {0}", name));
			}

			return usernameToId[foundUsernameMatch];
		}
	}
}
