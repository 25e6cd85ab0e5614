/*
 * Code-behind for a view deriving from UserControlBase rather than UserControl; its constructor
 * only loads the XAML-declared layout.
 */
using Maps.Plugins.Views;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for SectionControl.xaml
  /// </summary>
  public partial class SectionControl : UserControlBase
  {
    #region Constructors

    public SectionControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
