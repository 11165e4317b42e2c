// Stand-in for LORVIVIO.Editor.ValueChangedEventArgs<T> (maker's editor framework, not available).
using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// The old and new value of a changed property.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
