using System;

namespace Notifications
{
    /// <summary>
    /// Carries the new value of a change, such as the frame an animation player moved to.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        private readonly object value;

        public ValueChangedEventArgs(object value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            return value;
        }
    }
}
