// Stands in for FreshMvvm's FreshBasePageModel: the base of page models (Init, appearing and
// disappearing of its page, property change notice, CoreMethods, navigation service name).
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PageWasPopped;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public string CurrentNavigationServiceName { get; set; }

        public virtual void Init(object initData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WireEvents(Page page)
        {
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }

        internal void RaisePageWasPopped()
        {
            PageWasPopped?.Invoke(this, EventArgs.Empty);
        }
    }
}
