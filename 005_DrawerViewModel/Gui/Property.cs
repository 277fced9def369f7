using System;
using System.ComponentModel;

namespace CalvaRex.Common.Gui
{
    /// <summary>
    /// An observable value with validation. Value is set by bindings, ProgramSet by code; both
    /// notify only when the value changes.
    /// </summary>
    public class Property<T> : INotifyPropertyChanged
    {
        private T value;

        public Property(string name)
        {
            Name = name;
        }

        public Property(string name, T initial) : this(name)
        {
            value = initial;
        }

        public string Name { get; }

        /// <summary>
        /// Returns null for a valid value, otherwise the error text.
        /// </summary>
        public Func<T, string> Validate { get; set; }

        /// <summary>
        /// Called with the new value on every change made through Value, and through ProgramSet
        /// when it is asked to.
        /// </summary>
        public Action<T> Changed { get; set; }

        public bool HasError => Validate?.Invoke(value) != null;

        public T Value
        {
            get { return value; }
            set { Set(value, true); }
        }

        public void ProgramSet(T newValue, bool raiseChanged = true)
        {
            Set(newValue, raiseChanged);
        }

        /// <summary>
        /// Notifies the current value again, as if it had just changed.
        /// </summary>
        public void ForcePropertyChanged()
        {
            Notify(true);
        }

        private void Set(T newValue, bool raiseChanged)
        {
            if (Equals(value, newValue))
                return;
            value = newValue;
            Notify(raiseChanged);
        }

        private void Notify(bool raiseChanged)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasError)));
            if (raiseChanged)
                Changed?.Invoke(value);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
