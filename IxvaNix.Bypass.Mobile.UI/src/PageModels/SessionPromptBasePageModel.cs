/*
 * Backs a popup prompt with OK and Cancel commands and passes the user's first choice to the
 * caller after popping the popup. The choice goes to a pending AwaitUserSelection task when there
 * is one. Otherwise it is raised through an event handler passed in as init data. Init clears the
 * one-choice guard, so each showing accepts one selection.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.UI.Extensions;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class SessionPromptBasePageModel : FreshBasePageModel
    {
        #region Variables
        /// <summary>
        /// Taken from initData when that is an EventHandler of PromptSelectionEventArguments, and
        /// used only when no AwaitUserSelection call is waiting.
        /// </summary>
        private event EventHandler<PromptSelectionEventArguments> _userSelectionMade;
        private TaskCompletionSource<PromptSelection> _tcs;
        /// <summary>
        /// Lets only the first OK or Cancel through; Init clears it for the next showing.
        /// </summary>
        private bool _selectionMade;
        #endregion

        #region Properties
        private ICommand _okCommand;
        public ICommand OkCommand
        {
            get { return _okCommand; }
            private set
            {
                if (object.Equals(_okCommand, value))
                {
                    return;
                }

                _okCommand = value;
                RaisePropertyChanged(nameof(OkCommand));
            }
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                if (object.Equals(_cancelCommand, value))
                {
                    return;
                }

                _cancelCommand = value;
                RaisePropertyChanged(nameof(CancelCommand));
            }
        }
        #endregion

        public SessionPromptBasePageModel()
        {
            OkCommand = new Command(async () => await OnUserSelection(PromptSelection.OK));
            CancelCommand = new Command(async () => await OnUserSelection(PromptSelection.Cancel));
        }

        #region Lifecycle Methods
        public override void Init(object initData)
        {
            base.Init(initData);
            _selectionMade = false;
            if (initData is EventHandler<PromptSelectionEventArguments>)
            {
                _userSelectionMade = (EventHandler<PromptSelectionEventArguments>)initData;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pops the popup page, and returns the result
        /// </summary>
        private async Task OnUserSelection(PromptSelection selection)
        {
            if (_selectionMade)
            {
                return;
            }
            // Set before the pop is awaited, so a second tap while the popup is closing returns at
            // the check above.
            _selectionMade = true;

            await CoreMethods.PopPopupPageModel(true);

            // A waiting AwaitUserSelection call takes the result, and the event is not raised.
            if (_tcs != null)
            {
                _tcs.SetResult(selection);
            }
            else
            {
                _userSelectionMade?.Invoke(this, new PromptSelectionEventArguments(selection));
            }
        }

        /// <summary>
        /// Awaits the user selection
        /// </summary>
        public async Task<PromptSelection> AwaitUserSelection()
        {
            // The source is cleared once the result arrives, so later selections fall back to the
            // event handler.
            _tcs = new TaskCompletionSource<PromptSelection>();
            var result = await _tcs.Task;
            _tcs = null;

            return result;
        }
        #endregion
    }

    public class PromptSelectionEventArguments : EventArgs
    {
        public PromptSelection PromptSelection { get; private set; }
        public PromptSelectionEventArguments(PromptSelection selection)
        {
            PromptSelection = selection;
        }
    }
}
