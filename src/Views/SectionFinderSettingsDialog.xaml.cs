/*
 * Code-behind for a WPF user control shown as a settings dialog; its constructor only builds the
 * visual tree declared in XAML.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for SectionFinderSettingsDialog.xaml
  /// </summary>
  public partial class SectionFinderSettingsDialog : UserControl
  {
    #region Constructors

    public SectionFinderSettingsDialog()
    {
      // Until this call returns, none of the elements named in the markup exist.
      InitializeComponent();
    }

    #endregion
  }
}
