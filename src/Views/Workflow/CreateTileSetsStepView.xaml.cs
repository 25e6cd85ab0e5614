/*
 * Code-behind for a workflow step view built on a plain WPF UserControl; its only code is the
 * constructor that loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
  /// <summary>
  /// Interaction logic for CreateTileSetsStepView.xaml
  /// </summary>
  public partial class CreateTileSetsStepView : UserControl
  {
    #region Constructors

    public CreateTileSetsStepView()
    {
      // This call must run before any element named in the markup is accessed from code.
      InitializeComponent();
    }
    #endregion
  }
}
