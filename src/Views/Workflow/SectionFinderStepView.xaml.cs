/*
 * Code-behind for the section finder step view; its constructor only loads the XAML markup via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for SectionFinderStepView.xaml
    /// </summary>
    public partial class SectionFinderStepView : UserControl
    {
        public SectionFinderStepView()
        {
            InitializeComponent();
        }
    }
}
