/*
 * Code-behind for a WPF Menu subclass whose entire content comes from its XAML; the constructor
 * only loads that markup.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for StitchAllMenuView.xaml
  /// </summary>
  public partial class StitchAllMenuView : Menu
  {
    #region Constructors

    public StitchAllMenuView()
    {
      InitializeComponent();
    }

    #endregion
  }
}
