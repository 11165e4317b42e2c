// Stand-in for LORVIVIO.Editor.Model.SuspendUndoEngine and SuspendUndoEngineMode (maker's editor
// framework, not available).
using System;

namespace LORVIVIO.Editor.Model
{
    [Flags]
    public enum SuspendUndoEngineMode
    {
        Undo = 1,
        Redo = 2,
        Both = Undo | Redo,
        UndoEvents = 4,
        PropertyChanged = 8,
        Everything = Both | UndoEvents | PropertyChanged
    }

    /// <summary>
    /// Suspends the engine in the given mode until disposed; a null engine is allowed.
    /// </summary>
    public class SuspendUndoEngine : DisposableObject
    {
        private readonly UndoEngine _engine;
        private readonly SuspendUndoEngineMode _mode;

        public SuspendUndoEngine(UndoEngine engine, SuspendUndoEngineMode mode)
        {
            _engine = engine;
            _mode = mode;
            if (_engine != null)
            {
                _engine.Suspend(mode);
            }
        }

        protected override void DisposeManagedResources()
        {
            if (_engine != null)
            {
                _engine.Resume(_mode);
            }
        }
    }
}
