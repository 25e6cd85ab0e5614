// Stand-in for the host's closable content interface (Rendario.Applications.Perseus.Base.Interfaces):
// content shown in a dialog asks the dialog to close it.
using System;

namespace Rendario.Applications.Perseus.Base.Interfaces
{
    /// <summary>Dialog content that can ask its dialog to close.</summary>
    public interface IClosing
    {
        bool IsClosing { get; }

        /// <summary>Raised when the content wants its dialog closed.</summary>
        event EventHandler Closing;

        /// <summary>Called by the dialog once it has closed.</summary>
        void SetClosed();
    }
}
