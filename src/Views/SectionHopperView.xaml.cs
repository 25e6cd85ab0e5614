/*
 * Code-behind for a WPF user control whose constructor only builds the visual tree declared in its
 * XAML markup.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views
{
  /// <summary>
  /// Interaction logic for SectionHopperView.xaml
  /// </summary>
  public partial class SectionHopperView : UserControl
  {
    #region Constructors

    public SectionHopperView()
    {
      InitializeComponent();
    }

    #endregion
  }
}
