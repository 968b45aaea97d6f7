using System;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.UI.PageModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxvaNix.Bypass.Mobile.UI.Pages
{
	/// <summary>
	/// Class CodeInitializationPage.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CodeInitializationPage : PopupPage
	{
		/// <summary>
		/// The vm
		/// </summary>
		CodeInitializationPageModel vm;

		/// <summary>
		/// Initializes a new instance of the <see cref="Pages.CodeInitializationPage" /> class.
		/// </summary>
		public CodeInitializationPage(ICoreServices coreServices, INotificationScheduler scheduler, string code)
		{
			InitializeComponent();
			// The model is kept in a field so OnAppearing can reach it without casting
			// BindingContext.
			vm = new CodeInitializationPageModel(coreServices,scheduler,code);
			BindingContext = vm;
		}

		/// <summary>
		/// Called when appearing.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();
			// This runs on every appearance, not just the first. OnAppearing returns to the
			// framework before InitializeMotion finishes.
			await vm.InitializeMotion();
		}
	}
}
