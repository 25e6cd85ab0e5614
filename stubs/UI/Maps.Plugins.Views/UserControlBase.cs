// Stand-in for the host's base of plug-in views (Maps.Plugins.Views): a plain WPF UserControl.
using System.Windows.Controls;

namespace Maps.Plugins.Views
{
    /// <summary>Base class of the plug-in's XAML views.</summary>
    public class UserControlBase : UserControl
    {
    }
}
