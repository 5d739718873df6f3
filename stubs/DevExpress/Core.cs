// Stand-in for the DevExpress WPF core types, written from this program's callers.
using System;

namespace DevExpress.Xpf.Core
{
    /// <summary>Carries the old and the new value of something that changed.</summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
