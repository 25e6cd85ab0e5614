/*
 * Code-behind for a WPF user control whose constructor only loads the content and layout defined
 * in its XAML markup by calling InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for TileSetArrayResultsControl.xaml
  /// </summary>
  public partial class TileSetArrayResultsControl : UserControl
  {
    #region Constructors

    public TileSetArrayResultsControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
