/*
 * An Entry subclass with no added members or behavior of its own.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.CustomControls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
        }
    }
}
