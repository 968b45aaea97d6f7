using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
    /// <summary>
    /// Class CenteredContentBasePage.
    /// </summary>
    public abstract class CenteredContentBasePage : BasePage
    {
		/// <summary>
		/// The maximum centered content width
		/// </summary>
        private const int MAX_CENTERED_CONTENT_WIDTH = 800;
		/// <summary>
		/// The sized for phone
		/// </summary>
        private bool _sizedForPhone = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="CenteredContentBasePage"/> class.
		/// </summary>
        public CenteredContentBasePage()
		{
            // The resource must be registered in Application.Current.Resources before any derived
            // page is built, otherwise the indexer throws.
            this.ControlTemplate = (ControlTemplate)Application.Current.Resources["CenteredContentTemplate"];
		}


        protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

            ResizeControlTemplate(width, height);
		}

		/// <summary>
		/// Resizes the control template.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
        private void ResizeControlTemplate(double width, double height)
		{
            // The names must match the x:Name values inside CenteredContentTemplate.
            Grid containerGrid = this.FindTemplateElementByName<Grid>("ContainerGrid");
			Grid contentGrid = this.FindTemplateElementByName<Grid>("ContentGrid");

			// Do this once for phones only and not for tablets.
			if (Device.Idiom == TargetIdiom.Phone && !_sizedForPhone)
			{
				// On phones this is set on the first allocation only, and later size changes such
				// as rotation leave it as is.
				contentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
				_sizedForPhone = true;
			}
            // Center content on tablets
			else if (Device.Idiom != TargetIdiom.Phone && width > MAX_CENTERED_CONTENT_WIDTH)
			{
                contentGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
				// Wider tablets get a fixed 800-wide centred column. For example, a width of 1024
				// leaves 112 on each side.
				contentGrid.WidthRequest = MAX_CENTERED_CONTENT_WIDTH;
			}
            else if (Device.Idiom != TargetIdiom.Phone && width <= MAX_CENTERED_CONTENT_WIDTH)
			{
				// -1 clears the width request so the grid fills again once the width drops to 800
				// or less.
				contentGrid.WidthRequest = -1; 
				contentGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			}

		}
    }
}
