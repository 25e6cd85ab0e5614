/*
 * WPF user control that exposes one brush, SectionColor, as a dependency property so that XAML,
 * styles or data binding can set it; the constructor loads the markup, and the property getter and
 * setter forward to the registered property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Views.SharedControls
{
  /// <summary>
  /// Interaction logic for DemoSectionItem.xaml
  /// </summary>
  public partial class DemoSectionItem : UserControl
  {
        #region Constructors

    public DemoSectionItem()
    {
      InitializeComponent();
    }
    #endregion

    #region Properties

    public SolidColorBrush SectionColor
    {
      // The cast relies on the registration's declared type, which makes SetValue reject any value
      // that is not a SolidColorBrush; when the property has never been set, the getter returns
      // null because no default metadata is given.
      get { return (SolidColorBrush)GetValue(SectionColorProperty); }
      set { SetValue(SectionColorProperty, value); }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Registered without metadata, so a change raises no callback; bindings and styles go through
    /// this identifier directly and do not call the CLR wrapper above.
    /// </summary>
    public static DependencyProperty SectionColorProperty = DependencyProperty.Register("SectionColor", typeof(SolidColorBrush), typeof(DemoSectionItem));

    #endregion

  }
}
