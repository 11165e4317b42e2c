/*
 * Declares two enums: one for the section of a change being parsed, one for a file's recorded
 * action.
 */
using CommitWatcher.Enums;
using NLog;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;

namespace CommitWatcher.Enums
{
    public enum ChangeParseState
    {
        /// <summary>
        /// Explicit values pin each parse state's integer.
        /// </summary>
        ChangeHeader = 0,
        ChangeComment = 1,
        ChangeFilelist = 2
    }

    public enum P4State
    {
        Branch,
        Delete,
        Edit,
        Add,
        Move_Add,
        Move_Delete
    }
}
