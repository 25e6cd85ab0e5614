/*
 * Code-behind for a settings view deriving from UserControlBase; it adds nothing beyond loading
 * its XAML-declared layout.
 */
using Maps.Plugins.Views;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for StitchAllSettingsView.xaml
  /// </summary>
  public partial class StitchAllSettingsView : UserControlBase
  {
    #region Constructors

    public StitchAllSettingsView()
    {
      InitializeComponent();
    }

    #endregion
  }
}
