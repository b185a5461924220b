/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PosAgent.UI.Views.Order
{
    public partial class PrintOptionsPopup : UserControl
    {
        public PrintOptionsPopup()
        {
            InitializeComponent();
        }
    }
}
