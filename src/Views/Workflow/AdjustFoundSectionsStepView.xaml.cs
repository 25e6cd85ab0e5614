/*
 * Code-behind for the adjust-found-sections step view; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for AdjustFoundSectionsStepView.xaml
    /// </summary>
    public partial class AdjustFoundSectionsStepView : UserControl
    {
        public AdjustFoundSectionsStepView()
        {
            InitializeComponent();
        }
    }
}
