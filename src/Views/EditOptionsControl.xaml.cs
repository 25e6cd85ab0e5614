/*
 * Code-behind for a WPF user control that adds no behavior of its own beyond loading the layout
 * declared in its XAML.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for EditOptionsControl.xaml
  /// </summary>
  public partial class EditOptionsControl : UserControl
  {
    #region Constructors

    public EditOptionsControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
