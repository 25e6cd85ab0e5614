/*
 * Code-behind for the section detection step view; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for SectionDetectionStepView.xaml
    /// </summary>
    public partial class SectionDetectionStepView : UserControl
    {
        public SectionDetectionStepView()
        {
            InitializeComponent();
        }
    }
}
