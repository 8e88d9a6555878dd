/*
 * WPF user control whose visuals are defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace FentaRen
{
    public partial class ArrowImage : UserControl
    {
        public ArrowImage()
        {
            // Builds the XAML-defined content.
            InitializeComponent();
        }
    }
}
