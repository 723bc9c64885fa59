// Stand-in for the Xceed Extended WPF Toolkit's MessageBox (the toolkit is not served by the
// package registry): shows the text to the user in WPF's own message box.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText)
        {
            return System.Windows.MessageBox.Show(owner, messageText);
        }
    }
}
