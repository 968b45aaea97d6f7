/*
 * Rearranges the last-decision description and image in the page grid on each size change: side by
 * side when the page is wider than tall, stacked under each other otherwise.
 */
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    public partial class LastDecisionPage : OrientationAwareBasePage
    {
        public LastDecisionPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // A square page counts as portrait. For example 800 by 400 places the description in
            // column 0 and the image in column 3, both spanning rows 0 to 3.
            if (width > height)
            {
                // Landscape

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
                // Portrait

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
