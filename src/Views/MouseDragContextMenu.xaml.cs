/*
 * Code-behind for a WPF Menu subclass with no logic of its own; its items come entirely from its
 * XAML markup.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for MouseDragContextMenu.xaml
  /// </summary>
  public partial class MouseDragContextMenu : Menu
  {
    #region Constructors

    public MouseDragContextMenu()
    {
      InitializeComponent();
    }

    #endregion
  }
}
