// Stand-in for the delegate of the host's hot-key events (Maps.Plugins.Interfaces.Services): handlers taking WPF's KeyEventArgs.
// A delegate of its own (not EventHandler<KeyEventArgs>) keeps PresentationCore out of the events' accessor signatures, so that
// a class implementing IApplicationHotKeysService still loads where PresentationCore is missing (Mono).
using System.Windows.Input;

namespace Maps.Plugins.Interfaces.Services
{
    /// <summary>Handles an application-wide key press (IApplicationHotKeysService.AppKeyDownPressed / AppKeyUpPressed).</summary>
    public delegate void AppKeyEventHandler(object sender, KeyEventArgs e);
}
