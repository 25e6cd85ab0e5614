/*
 * Code-behind for the perform-refinement-choice step view; its constructor only loads the XAML
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for PerformRefinementChoiceStepView.xaml
    /// </summary>
    public partial class PerformRefinementChoiceStepView : UserControl
    {
        public PerformRefinementChoiceStepView()
        {
            InitializeComponent();
        }
    }
}
