using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Ralvitra.Behaviors
{
    /// <summary>
    /// Checks the text of an Entry as a name: IsValid is true only while the text is not blank and
    /// is not one of the names in NowAllowed (the names already taken, e.g. NotAllowedProjectNames).
    /// Pages bind a label colour and the save button's IsEnabled to IsValid.
    /// </summary>
    public class UniqueNameBehavior : BehaviorBase<Entry>
    {
        public static readonly BindableProperty NowAllowedProperty =
            BindableProperty.Create(nameof(NowAllowed), typeof(IEnumerable<string>), typeof(UniqueNameBehavior), null,
                propertyChanged: (bindable, oldValue, newValue) => ((UniqueNameBehavior)bindable).Validate());

        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(UniqueNameBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        /// Names the entry may not take. The comparison is exact after trimming the entry's text,
        /// the same test the view models use when they propose a free name.
        /// </summary>
        public IEnumerable<string> NowAllowed
        {
            get => (IEnumerable<string>)GetValue(NowAllowedProperty);
            set => SetValue(NowAllowedProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set => SetValue(IsValidPropertyKey, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
            Validate();
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        private void Validate()
        {
            var text = AssociatedObject?.Text?.Trim();
            IsValid = !string.IsNullOrEmpty(text) && !(NowAllowed?.Contains(text) ?? false);
        }
    }
}
