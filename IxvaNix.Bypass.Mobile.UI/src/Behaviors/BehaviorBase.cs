/*
 * Base for Xamarin.Forms behaviors. It tracks the element it is attached to and mirrors that
 * element's BindingContext onto the behavior, so bindings declared on the behavior resolve against
 * the element's data. The context-change handler is subscribed on attach and removed on detach,
 * when AssociatedObject is cleared.
 */
using System;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        private T _associatedObject;
        public T AssociatedObject
        {
            get { return _associatedObject; }
            private set
            {
                // PropertyChanged is raised only when the attached element actually changes.
                if (Equals(_associatedObject, value)) return;
                _associatedObject = value;
                OnPropertyChanged();
            }
        }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            // A null context is not copied here; the change handler fills it in later.
            if (bindable.BindingContext != null)
                BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e) =>
            OnBindingContextChanged();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
