/*
 * Code-behind for a workflow step view built on a plain WPF UserControl; it declares no fields,
 * properties or handlers, only a constructor that loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Models;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;
using Maps.Plugins.Views;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.Workflow
{
    /// <summary>
    /// Interaction logic for SectionPreviewStepView.xaml
    /// </summary>
    public partial class SectionPreviewStepView : UserControl
    {
        #region Constructors

        public SectionPreviewStepView()
        {
            // Creates the elements declared in the markup and connects them to this instance, so
            // named elements are null before it runs.
            InitializeComponent();
        }
        #endregion
    }
}
