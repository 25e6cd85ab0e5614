// Stand-in for the host's system lock (Maps.Plugins.Data.Services.Notification): a flag that announces its changes.
using System;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Plugins.Data.Services.Notification
{
    /// <summary>The stand-in system lock: setting IsLocked to a new value raises IsLockedChanged.</summary>
    public class InMemorySystemLockService : ISystemLockService
    {
        private bool isLocked;

        public event EventHandler IsLockedChanged;

        public bool IsLocked
        {
            get
            {
                return isLocked;
            }

            set
            {
                if (isLocked == value)
                {
                    return;
                }

                isLocked = value;
                IsLockedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
