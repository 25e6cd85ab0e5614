/*
 * Code-behind for a WPF user control holding settings; its constructor only loads the layout
 * declared in XAML, and the class defines no further members.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for StitchDuringAcquisitionSettingsControl.xaml
  /// </summary>
  public partial class StitchDuringAcquisitionSettingsControl : UserControl
  {
    #region Constructors

    public StitchDuringAcquisitionSettingsControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
