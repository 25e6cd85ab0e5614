/*
 * Code-behind for a workflow step view deriving from UserControlBase; it defines no behavior
 * beyond loading the layout declared in its XAML.
 */
using Maps.Plugins.Views;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
  /// <summary>
  /// Interaction logic for AcquireTileSetArraysStepView.xaml
  /// </summary>
  public partial class AcquireTileSetArraysStepView : UserControlBase
  {
    #region Constructors

    public AcquireTileSetArraysStepView()
    {
      InitializeComponent();
    }
    #endregion
  }
}
