/*
 * Code-behind for the manual section creation step view; its constructor only loads the XAML
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for ManualSectionCreationStepView.xaml
    /// </summary>
    public partial class ManualSectionCreationStepView : UserControl
    {
        public ManualSectionCreationStepView()
        {
            InitializeComponent();
        }
    }
}
