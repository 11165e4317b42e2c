// Stand-in for LORVIVIO.Editor.Model.ModelCollection<T> and ReadOnlyModelCollection<T> (maker's
// editor framework, not available): observable lists of a model's children.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.Model
{
    public class ModelCollection<T> : ObservableCollection<T>
    {
        private IUndoEngineProvider _undoEngineProvider;

        public ModelCollection()
        {
        }

        public ModelCollection(IUndoEngineProvider owner)
        {
            _undoEngineProvider = owner;
        }

        public ModelCollection(IUndoEngineProvider owner, IEnumerable<T> items)
            : base(items)
        {
            _undoEngineProvider = owner;
        }

        /// <summary>
        /// Names the model whose undo engine the collection's changes belong to.
        /// </summary>
        public void SetUndoEngineProvider(IUndoEngineProvider provider)
        {
            _undoEngineProvider = provider;
        }
    }

    public class ReadOnlyModelCollection<T> : ReadOnlyObservableCollection<T>
    {
        public ReadOnlyModelCollection(ModelCollection<T> list)
            : base(list)
        {
        }
    }
}
