// Stand-in for ComponentOne's C1.WPF.PropertyChangedEventArgs<T> (C1.WPF.dll, third-party): the new value of a changed property.
using System;

namespace C1.WPF
{
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; private set; }
    }
}
