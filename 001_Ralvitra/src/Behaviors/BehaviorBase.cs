using System;
using Xamarin.Forms;

namespace Ralvitra.Behaviors
{
    /// <summary>
    /// Base for the behaviors used in XAML. A behavior is not part of the visual tree, so it takes
    /// the BindingContext of the element it is attached to and follows its changes; without this,
    /// bindings on the behavior's own properties would never resolve.
    /// </summary>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        /// <summary>
        /// The element this behavior is attached to, or null once it is detached.
        /// </summary>
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject?.BindingContext;
        }
    }
}
