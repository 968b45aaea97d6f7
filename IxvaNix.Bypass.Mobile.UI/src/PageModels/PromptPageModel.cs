using System.Windows.Input;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    /// <summary>
    /// Prompt PageModel is the page used only for the popup prompt that the user has triggered
    /// </summary>
    public class PromptPageModel : FreshBasePageModel
    {
        /// <summary>
        /// This event is declared but never raised in the code here.
        /// </summary>
        public event EventHandler OnClick;

        private Prompt prompt;

        /// <summary>
        /// Gets or sets the prompt.
        /// </summary>
        public Prompt Prompt
        {
            get => prompt;
            set
            {
                if (object.Equals(prompt, value))
                    return;

                prompt = value;
                RaisePropertyChanged(nameof(Prompt));
            }
        }


        private ICommand popUpClickCommand;

        /// <summary>
        /// Gets or sets the pop up click command.
        /// </summary>
        public ICommand PopUpClickCommand
        {
            get => popUpClickCommand;
            set
            {
                if (object.Equals(popUpClickCommand, value))
                    return;

                popUpClickCommand = value;
                RaisePropertyChanged(nameof(PopUpClickCommand));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PromptPageModel() : base()
        {
            // The OK tap pops the top popup from the main navigation container. That is the same
            // container OnDonotHaveAccount makes sure exists before it pushes this prompt.
            PopUpClickCommand = new Command(async () => { await HandlePopUpClick(); });
        }
        private async Task HandlePopUpClick()
        {
            await App.MainNavigationContainer.Navigation.PopPopupAsync(true);
        }
    }
}
