// Stand-in for the phone's application lifecycle service (Microsoft.Phone.Shell), which no
// package serves on the desktop. Program joins the game window's focus events to it: losing
// focus is the deactivation, getting it back is the activation. As on the phone, Activated is
// raised only after a Deactivated, so a fresh start raises neither.
using System;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        static readonly PhoneApplicationService current = new PhoneApplicationService();
        bool deactivated;

        public static PhoneApplicationService Current
        {
            get { return current; }
        }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void WindowDeactivated(object sender, EventArgs e)
        {
            if (!deactivated)
            {
                deactivated = true;
                if (Deactivated != null)
                {
                    Deactivated(this, new DeactivatedEventArgs());
                }
            }
        }

        public void WindowActivated(object sender, EventArgs e)
        {
            if (deactivated)
            {
                deactivated = false;
                if (Activated != null)
                {
                    Activated(this, new ActivatedEventArgs());
                }
            }
        }
    }
}
