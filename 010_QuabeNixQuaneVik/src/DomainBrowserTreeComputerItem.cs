/*
 * WPF user control whose constructor loads its XAML-defined visual content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.QuaneVik
{
    internal partial class DomainBrowserTreeComputerItem : UserControl
    {
        public DomainBrowserTreeComputerItem()
        {
            InitializeComponent();
        }
    }
}
