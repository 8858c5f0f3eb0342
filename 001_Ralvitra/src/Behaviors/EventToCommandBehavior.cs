using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralvitra.Behaviors
{
    /// <summary>
    /// Runs a command when the named event of the element fires, e.g. EventName="ItemTapped" on a
    /// ListView. The command receives CommandParameter when one is set; otherwise the event
    /// arguments, passed through EventArgsConverter when one is set.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
                propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty EventArgsConverterProperty =
            BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty EventArgsConverterParameterProperty =
            BindableProperty.Create(nameof(EventArgsConverterParameter), typeof(object), typeof(EventToCommandBehavior), null);

        private EventInfo eventInfo;
        private Delegate handler;

        /// <summary>
        /// Name of a public event of the element, for example ItemTapped, Appearing or Completed.
        /// </summary>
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

        /// <summary>
        /// Turns the event arguments into the command parameter, e.g. ItemTappedEventArgsConverter.
        /// </summary>
        public IValueConverter EventArgsConverter
        {
            get => (IValueConverter)GetValue(EventArgsConverterProperty);
            set => SetValue(EventArgsConverterProperty, value);
        }

        public object EventArgsConverterParameter
        {
            get => GetValue(EventArgsConverterParameterProperty);
            set => SetValue(EventArgsConverterParameterProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            AddEventHandler(EventName);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            RemoveEventHandler();
            base.OnDetachingFrom(bindable);
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior.AssociatedObject == null)
                return;

            behavior.RemoveEventHandler();
            behavior.AddEventHandler((string)newValue);
        }

        /// <summary>
        /// Throws when the element has no public event of that name, so a misspelt EventName shows
        /// up when the page is built rather than as a tap that silently does nothing.
        /// </summary>
        private void AddEventHandler(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name);
            if (eventInfo == null)
                throw new ArgumentException($"EventToCommandBehavior: no event '{name}' on {AssociatedObject.GetType().Name}.");

            // Any event handler type fits OnEventRaised, whose parameters are both object.
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised));
            handler = method.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        private void RemoveEventHandler()
        {
            if (eventInfo != null && handler != null && AssociatedObject != null)
            {
                eventInfo.RemoveEventHandler(AssociatedObject, handler);
            }
            eventInfo = null;
            handler = null;
        }

        private void OnEventRaised(object sender, object eventArgs)
        {
            var command = Command;
            if (command == null)
                return;

            var parameter = CommandParameter;
            if (parameter == null)
            {
                parameter = EventArgsConverter != null
                    ? EventArgsConverter.Convert(eventArgs, typeof(object), EventArgsConverterParameter, CultureInfo.CurrentUICulture)
                    : eventArgs;
            }

            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
