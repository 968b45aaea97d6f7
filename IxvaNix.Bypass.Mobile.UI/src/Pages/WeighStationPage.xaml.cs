/*
 * A page without a navigation bar that moves its decision text and image between two grid
 * arrangements on every layout pass. In landscape they sit side by side, and in portrait they
 * stack in rows below each other.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using FFImageLoading.Svg.Forms;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using IGestureRecognizer = Xamarin.Forms.IGestureRecognizer;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class WeighStationPage : OrientationAwareBasePage
    {
        public WeighStationPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A square allocation takes the portrait arrangement.
            var isLandscape = width > height;

            if (isLandscape)
            {
                // In landscape both elements span rows 0 to 3, with the text in column 0 and the
                // image in column 3.
                Grid.SetRow(DecisionDescription, 0);
                Grid.SetRowSpan(DecisionDescription, 4);
                Grid.SetColumn(DecisionDescription, 0);
                Grid.SetColumnSpan(DecisionDescription, 1);

                Grid.SetRow(DecisionImage, 0);
                Grid.SetRowSpan(DecisionImage, 4);
                Grid.SetColumn(DecisionImage, 3);
                Grid.SetColumnSpan(DecisionImage, 1);
            }
            else
            {
                // Each branch sets all four grid properties, because attached properties persist.
                // Without the resets, for example, the 4-row span from landscape would still apply
                // after rotating to portrait.
                Grid.SetRow(DecisionDescription, 1);
                Grid.SetRowSpan(DecisionDescription, 1);
                Grid.SetColumn(DecisionDescription, 0);
                Grid.SetColumnSpan(DecisionDescription, 3);

                Grid.SetRow(DecisionImage, 2);
                Grid.SetRowSpan(DecisionImage, 1);
                Grid.SetColumn(DecisionImage, 0);
                Grid.SetColumnSpan(DecisionImage, 3);
            }
        }
    }
}
