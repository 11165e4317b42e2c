// Stand-in for LORVIVIO.Editor.UndoEngine, IUndoEngineProvider and UndoRedoBatch (maker's editor
// framework, not available): only the members the models call. No undo history is kept; the engine
// holds the suspensions (SuspendUndoEngine) set on it.
using System.Collections.Generic;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Gives the undo engine that a model's changes belong to.
    /// </summary>
    public interface IUndoEngineProvider
    {
        UndoEngine UndoEngine { get; }
    }

    public class UndoEngine
    {
        private readonly List<SuspendUndoEngineMode> _suspensions = new List<SuspendUndoEngineMode>();

        /// <summary>
        /// True while the engine replays an undo or redo; this stand-in never replays.
        /// </summary>
        public bool PerformingEvent { get; }

        internal void Suspend(SuspendUndoEngineMode mode)
        {
            _suspensions.Add(mode);
        }

        internal void Resume(SuspendUndoEngineMode mode)
        {
            _suspensions.Remove(mode);
        }

        /// <summary>
        /// True when an open suspension covers every flag of mode.
        /// </summary>
        internal bool IsSuspended(SuspendUndoEngineMode mode)
        {
            return _suspensions.Exists(s => (s & mode) == mode);
        }
    }

    /// <summary>
    /// Groups the changes made while it is open into one undo step; with no history kept there is
    /// nothing to group. A null engine is allowed.
    /// </summary>
    public class UndoRedoBatch : DisposableObject
    {
        public UndoRedoBatch(UndoEngine engine)
        {
        }
    }
}
