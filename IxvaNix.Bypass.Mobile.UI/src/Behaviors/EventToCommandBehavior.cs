using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.UI.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName, for controls such
    /// as Switch that have no Command of their own. Command and CommandParameter bind against the
    /// view's BindingContext, which BehaviorBase keeps in step.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // EventName must be set before attaching and is read only here, so changing it later
            // has no effect. GetRuntimeEvent also finds public events inherited from base types.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
            {
                throw new ArgumentException($"EventToCommandBehavior: no event named {EventName} on {bindable.GetType().Name}");
            }

            // GetDeclaredMethod finds the private OnEvent. CreateDelegate accepts any handler type
            // shaped (object, args derived from EventArgs). Events with another signature throw.
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // The handler built at attach time is the one removed, so events stop reaching Command
            // once the view is detached.
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            _handler = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            // The event's own arguments are never passed on. Command only ever receives
            // CommandParameter, and CanExecute is checked on every event.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
