/*
 * Code-behind for the overview image step view; its constructor only loads the XAML markup via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for OverviewImageStepView.xaml
    /// </summary>
    public partial class OverviewImageStepView : UserControl
    {
        public OverviewImageStepView()
        {
            InitializeComponent();
        }
    }
}
