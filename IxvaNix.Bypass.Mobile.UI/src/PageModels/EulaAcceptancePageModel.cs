/*
 * Backs the EULA acceptance screen. The caller awaits GetResult, whose task completes with true
 * only when the accept command runs; nothing else completes it. ShowAgreementCommand hides the
 * prompt. The accept button starts disabled, and enabling it is left to whatever sets
 * IsAcceptButtonEnabled.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using IxvaNix.Bypass.Mobile.Core.Generic;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
	public class EulaAcceptancePageModel : BasePageModel
	{
		#region private members
		bool _showEulaPrompt;

		/// <summary>
		/// Completed only by AcceptAgreement; TrySetResult lets repeated accept taps pass without
		/// throwing, and only the first sets the result.
		/// </summary>
		readonly TaskCompletionSource<bool?> _tcs = new TaskCompletionSource<bool?>();
		
		#endregion

		#region public properties

		public bool ShowEulaPrompt
		{
			get { return _showEulaPrompt; }
			set
			{
				if (_showEulaPrompt == value)
					return;
				_showEulaPrompt = value;
				RaisePropertyChanged(nameof(ShowEulaPrompt));
			}
		}


		bool _isAcceptButtonEnabled;
		public bool IsAcceptButtonEnabled
		{
			get { return _isAcceptButtonEnabled; }
			set
			{
				if (_isAcceptButtonEnabled == value)
					return;
				_isAcceptButtonEnabled = value;
				RaisePropertyChanged(nameof(IsAcceptButtonEnabled));
			}
		}

		string _eulaAgreementUri;
		public string EulaAgreementUri
		{
			get { return _eulaAgreementUri; }
			private set
			{
				if (string.Equals(_eulaAgreementUri, value))
					return;
				_eulaAgreementUri = value;
				RaisePropertyChanged(nameof(EulaAgreementUri));
			}
		}
		
		string _eulaVersionAndDate;
		public string EulaVersionAndDate
		{
			get { return _eulaVersionAndDate; }
			private set
			{
				if (string.Equals(_eulaVersionAndDate, value))
					return;
				_eulaVersionAndDate = value;
				RaisePropertyChanged(nameof(EulaVersionAndDate));
			}
		}
		ICommand _showAgreementCommand;
		public ICommand ShowAgreementCommand
		{
			get { return _showAgreementCommand; }
			private set
			{
				if (Equals(_showAgreementCommand, value))
					return;
				_showAgreementCommand = value;
				RaisePropertyChanged(nameof(ShowAgreementCommand));
			}
		}


        ICommand _acceptAgreementCommand;
		public ICommand AcceptAgreementCommand
		{
			get { return _acceptAgreementCommand; }
			private set
			{
				if (Equals(_acceptAgreementCommand, value))
					return;
				_acceptAgreementCommand = value;
				RaisePropertyChanged(nameof(AcceptAgreementCommand));
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// Returns the same task on every call, so every awaiter resumes together on acceptance.
		/// </summary>
		public Task<bool?> GetResult()
		{
			return _tcs.Task;
		}

		#endregion

		#region constructors
		public EulaAcceptancePageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler)
			: base(coreServices, notificatonScheduler)
		{
			// The prompt starts visible and the accept button disabled; the agreement link and
			// version text are fixed values.
			ShowEulaPrompt = true;

			ShowAgreementCommand = new Command(ShowAgreement);
			AcceptAgreementCommand = new Command(AcceptAgreement);
			IsAcceptButtonEnabled = false;
            EulaAgreementUri = "https://cdn.example/eula/mobile-app-eula.html";
            EulaVersionAndDate = "01/10/2024";
        }
		 
		void AcceptAgreement()
		{
			_tcs.TrySetResult(true);
		}

		void ShowAgreement()
		{
			// Hiding the prompt is its only effect; it does not enable the accept button.
			ShowEulaPrompt = false;
		}

        #endregion
    }
}
