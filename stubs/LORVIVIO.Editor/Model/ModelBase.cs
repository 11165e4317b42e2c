// Stand-in for LORVIVIO.Editor.Model.IModel and ModelBase (maker's editor framework, not available):
// the members the models call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// A node of a model tree.
    /// </summary>
    public interface IModel
    {
        void NotifyPropertyChanged(string propertyName);
    }

    /// <summary>
    /// Base of the model classes: a parent, the undo engine taken from the parent, and property
    /// setters that raise PropertyChanged when the value changes.
    /// </summary>
    public abstract class ModelBase : IModel, INotifyPropertyChanged, ICloneable, IEquatable<IModel>, IUndoEngineProvider
    {
        protected ModelBase()
        {
        }

        protected ModelBase(IModel parent)
        {
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IModel Parent { get; private set; }

        /// <summary>
        /// The parent's engine; null for a model without a parent that provides one.
        /// </summary>
        public virtual UndoEngine UndoEngine
        {
            get
            {
                IUndoEngineProvider provider = Parent as IUndoEngineProvider;
                return provider != null ? provider.UndoEngine : null;
            }
        }

        public virtual object DeepClone()
        {
            throw new NotSupportedException();
        }

        public object Clone()
        {
            return DeepClone();
        }

        public virtual ValidationResult Validate(bool recursive)
        {
            return new ValidationResult();
        }

        public bool Equals(IModel other)
        {
            return other != null && EqualsCore(other);
        }

        protected virtual bool EqualsCore(IModel other)
        {
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// Raises PropertyChanged unless the undo engine has property changes suspended.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            UndoEngine engine = UndoEngine;
            if (engine != null && engine.IsSuspended(SuspendUndoEngineMode.PropertyChanged))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, EqualityComparer<T>.Default, new[] { propertyName });
        }

        protected bool SetProperty<T>(ref T field, T value, params string[] names)
        {
            return SetProperty(ref field, value, EqualityComparer<T>.Default, names);
        }

        protected bool SetProperty<T>(ref T field, T value, IEnumerable<string> names)
        {
            return SetProperty(ref field, value, EqualityComparer<T>.Default, names);
        }

        /// <summary>
        /// Stores value and raises PropertyChanged for each name; returns false, changing nothing,
        /// when comparer finds the value equal to the field.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, IEnumerable<string> names)
        {
            if (comparer.Equals(field, value))
            {
                return false;
            }

            field = value;
            foreach (string name in names)
            {
                NotifyPropertyChanged(name);
            }

            return true;
        }
    }
}
