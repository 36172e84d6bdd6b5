// Stand-in for ComponentOne's C1.WPF.C1TextBoxBase (C1.WPF.dll, third-party): the text box whose Text feeds a grid's full-text filter.
using System.Windows.Controls;

namespace C1.WPF
{
    public class C1TextBoxBase : TextBox
    {
    }
}
