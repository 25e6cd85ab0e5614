/*
 * Code-behind for a slider view deriving from UserControlBase; it defines no members beyond a
 * constructor that loads its XAML.
 */
using Maps.Plugins.Views;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for TileSetArraySliderControl.xaml
  /// </summary>
  public partial class TileSetArraySliderControl : UserControlBase
  {
    #region Constructors

    public TileSetArraySliderControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
