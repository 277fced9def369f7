using System;
using System.ComponentModel;

namespace CalvaRex.Common.Gui
{
    /// <summary>
    /// An observable value with validation. Value is set by bindings, ProgramSet by code; both
    /// notify only when the value changes, but ProgramSet asked for Changed runs it even then.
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
        /// Called with the new value on every change made through Value, and on every ProgramSet
        /// that asks for it, equal value included.
        /// </summary>
        public Action<T> Changed { get; set; }

        public bool HasError => Validate?.Invoke(value) != null;

        public T Value
        {
            get { return value; }
            set
            {
                if (!Equals(this.value, value))
                    ProgramSet(value);
            }
        }

        public void ProgramSet(T newValue, bool raiseChanged = true)
        {
            if (Equals(value, newValue))
            {
                if (raiseChanged)
                    Changed?.Invoke(value);
                return;
            }
            value = newValue;
            Notify(raiseChanged);
        }

        /// <summary>
        /// Notifies the current value again, as if it had just changed.
        /// </summary>
        public void ForcePropertyChanged()
        {
            Notify(true);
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
