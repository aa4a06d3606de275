/*
 * Code-behind for YellowRect; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Picolino.Controls
{
    /// <summary>
    /// Interaktionslogik für YellowRect.xaml
    /// </summary>
    public partial class YellowRect : UserControl
    {
        public YellowRect()
        {
            InitializeComponent();
        }
    }
}
