/*
 * Bridges a view's event to an ICommand. On attach it finds the event by name through reflection
 * and hooks a delegate built from OnEvent. Each time the event fires, it runs Command with
 * CommandParameter if the command allows it. It mirrors the view's BindingContext, also after
 * later changes, and on detach removes both the handler and that subscription. EventName is read
 * only once, at attach, so it must be set before the behavior is added.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace peltanix
{
    /// <summary>
    /// Runs Command when the named event of the attached view fires (e.g. a ListView's ItemTapped).
    /// The behavior takes the view's BindingContext so its bindings resolve against the page model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private View _view;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Taken now and kept in step by OnViewBindingContextChanged; without it, bindings on
            // Command and CommandParameter would have no source.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            // GetRuntimeEvent also finds public events inherited from base types, so a ListView's
            // ItemTapped resolves. An unknown name ends in the ArgumentException below.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
                throw new ArgumentException("EventToCommandBehavior: no event " + EventName);
            // Binds OnEvent to this instance as a delegate of the event's own handler type. This
            // works for events whose args derive from EventArgs, since OnEvent accepts EventArgs.
            _handler = Delegate.CreateDelegate(_eventInfo.EventHandlerType, this, typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)));
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Removal uses the same delegate instance that was added, which RemoveEventHandler
            // needs to find it.
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            // The parameter passed is the behavior's own CommandParameter, not the event args, so
            // a tapped item reaches the command only if it is bound there.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
