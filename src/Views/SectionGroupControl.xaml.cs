/*
 * Code-behind for a WPF user control with no members of its own; the constructor only loads its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for SectionGroupControl.xaml
  /// </summary>
  public partial class SectionGroupControl : UserControl
  {
    #region Constructors

    public SectionGroupControl()
    {
      // Any constructor logic that touches named elements must come after this call.
      InitializeComponent();
    }

    #endregion
  }
}
