// Stand-in for LORVIVIO.Editor.Model.ModelCollection<T> and ReadOnlyModelCollection<T> (maker's
// editor framework, not available): observable lists of a model's children. The owner names the undo
// engine of the collection's changes; with no undo history kept it is not held.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.Model
{
    public class ModelCollection<T> : ObservableCollection<T>
    {
        public ModelCollection()
        {
        }

        public ModelCollection(IUndoEngineProvider owner)
        {
        }

        public ModelCollection(IUndoEngineProvider owner, IEnumerable<T> items)
            : base(items)
        {
        }

        public void SetUndoEngineProvider(IUndoEngineProvider provider)
        {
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
