/*
 * Code-behind for a view deriving from UserControlBase; the constructor only builds the visual
 * tree from its XAML markup.
 */
using Maps.Plugins.Views;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for TileSetArrayControl.xaml
  /// </summary>
  public partial class TileSetArrayControl : UserControlBase
  {
    #region Constructors

    public TileSetArrayControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
