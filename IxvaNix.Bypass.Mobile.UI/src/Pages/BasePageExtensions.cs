using Xamarin.Forms;


namespace IxvaNix.Bypass.Mobile.UI.Pages
{
	/// <summary>
	/// Class BasePageExtensions.
	/// </summary>
    public static class BasePageExtensions
    {

		/// <summary>
		/// Finds the template element by name.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="name">The name.</param>
		/// <returns>T.</returns>
        public static T FindTemplateElementByName<T>(this Page page, string name) where T : Element
        {
            T element = default(T);

            // InternalChildren includes the applied ControlTemplate, so template elements can be
            // found by name. The first match in child order wins. The result is null when nothing
            // matches or the page is not an IPageController.
            if (page is IPageController pageController)
            {
                var children = pageController.InternalChildren;

                foreach (Element child in children)
                {
                    element = child.FindByName<T>(name);
                    if (element != null)
                        break;
                }
            }

            return element;
        }

    }
}
