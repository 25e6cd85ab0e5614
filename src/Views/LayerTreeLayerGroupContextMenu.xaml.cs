/*
 * Code-behind for a WPF Menu subclass whose constructor only loads the menu content declared in
 * the matching XAML markup.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for LayerTreeLayerGroupContextMenu.xaml
  /// </summary>
  public partial class LayerTreeLayerGroupContextMenu : Menu
  {
    #region Constructors

    public LayerTreeLayerGroupContextMenu()
    {
      InitializeComponent();
    }

    #endregion
  }
}
