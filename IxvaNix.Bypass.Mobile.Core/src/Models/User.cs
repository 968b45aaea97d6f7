using System.ComponentModel;
using System.Runtime.CompilerServices;
using PropertyChanged;

#nullable enable

namespace IxvaNix.Bypass.Mobile.Core.Models
{
	/// <summary>
	/// Fody weaves change notification into the setters and raises the declared event.
	/// </summary>
	[AddINotifyPropertyChangedInterface]
	public class User : INotifyPropertyChanged
	{
		public bool IsValid { get; set; }
		public string? Password { get; set; }
		public string? Username { get; set; }

		public event PropertyChangedEventHandler? PropertyChanged;
	}
}
