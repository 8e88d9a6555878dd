/*
 * Code-behind for a WPF user control whose constructor just loads the layout from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FentaRen
{
    /// <summary>
    /// Interaction logic for ScrollButton.xaml
    /// </summary>
    public partial class ScrollButton : UserControl
    {


        public ScrollButton()
        {
            // Without this call, the XAML content is never built and the control shows nothing.
            InitializeComponent();
        }
    }
}
