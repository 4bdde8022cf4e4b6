// Stand-in for the device's Microsoft.WindowsMobile.Status (the Windows Mobile state and notification broker),
// with only what DorleTra Clock calls. On the device the shell sets the foreground application's name and the
// watchers are told; here SetValue does that, on the caller's thread.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        CurrentApplication
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class ChangeEventArgs : EventArgs
    {
    }

    public class SystemState
    {
        private static readonly Dictionary<SystemProperty, object> values = new Dictionary<SystemProperty, object>();
        private static readonly List<SystemState> watchers = new List<SystemState>();
        private readonly SystemProperty property;

        public event ChangeEventHandler Changed;

        public SystemState(SystemProperty property)
        {
            this.property = property;
            watchers.Add(this);
        }

        public static object GetValue(SystemProperty property)
        {
            object value;
            values.TryGetValue(property, out value);
            return value;
        }

        // Sets a property's value and raises Changed on every SystemState that watches it.
        public static void SetValue(SystemProperty property, object value)
        {
            values[property] = value;
            foreach (SystemState state in watchers)
            {
                if (state.property == property && state.Changed != null)
                {
                    state.Changed(state, new ChangeEventArgs());
                }
            }
        }
    }
}
