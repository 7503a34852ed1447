/*
 * Hooks an event chosen by name, using reflection when the behavior is attached, and forwards each
 * firing to Command. OnAttachedTo builds a delegate of the event's own type over OnEvent. It keeps
 * that delegate with the EventInfo so OnDetachingFrom can remove the very same handler. EventName
 * is only read when attaching, so changing it later has no effect.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// Runs Command when the named event of the view fires, with the event args as the parameter.
    /// The behavior takes the view's binding context, so Command binds to the page model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior), null);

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

        private View _view;
        private EventInfo _eventInfo;
        private System.Delegate _handler;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Copied now and then followed through BindingContextChanged, because a behavior does
            // not inherit its view's binding context on its own.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            // A name that is not a public event of the view's runtime type gives null, and then no
            // handler is attached.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo != null)
            {
                // OnEvent takes object parameters, so one method can be bound to the event's
                // delegate type when its arguments are reference types.
                _handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
                _eventInfo.AddEventHandler(bindable, _handler);
            }
        }

        protected override void OnDetachingFrom(View bindable)
        {
            if (_eventInfo != null)
            {
                _eventInfo.RemoveEventHandler(bindable, _handler);
            }
            // Unsubscribed before _view is cleared, so the handler never runs with a null view.
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // The event args object itself is the command parameter, checked with CanExecute
            // before Execute.
            if (Command != null && Command.CanExecute(eventArgs))
            {
                Command.Execute(eventArgs);
            }
        }
    }
}
