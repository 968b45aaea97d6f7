/*
 * One bindable row in the alert settings list, holding a category key, its display text, the
 * on/off value and the AdminSetting flag. Each setter returns early when the value is unchanged
 * and otherwise raises PropertyChanged with the property's own name, which CallerMemberName
 * supplies.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class AlertTypeSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// The field target puts NonSerialized on the event's backing field, so subscribed handlers
        /// are left out when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private string _category;

        public string Category
        {
            get => _category;
            set
            {
                if (string.Equals(_category, value, StringComparison.Ordinal)) return;

                _category = value;
                OnPropertyChanged();
            }
        }

        private string _categoryDescription;

        public string CategoryDescription
        {
            get => _categoryDescription;
            set
            {
                if (string.Equals(_categoryDescription, value, StringComparison.Ordinal)) return;

                _categoryDescription = value;
                OnPropertyChanged();
            }
        }

        private bool _settingValue;

        public bool SettingValue
        {
            get => _settingValue;
            set
            {
                if (_settingValue == value) return;

                _settingValue = value;
                OnPropertyChanged();
            }
        }

        private bool _adminSetting;

        public bool AdminSetting
        {
            get => _adminSetting;
            set
            {
                if (_adminSetting == value) return;

                _adminSetting = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; called without an argument, it
        /// reports the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
