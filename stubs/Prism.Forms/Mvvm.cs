// Stand-in for Prism.Forms (Prism.Mvvm): BindableBase for view models, and ViewModelLocator, whose
// AutowireViewModel attached property gives a page the view model registered for it (or found by name).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value and raises PropertyChanged, only when it differs from the stored one.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>As SetProperty, and runs onChanged after storing and before PropertyChanged.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
            => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>
    /// AutowireViewModel="True" (XAML: xmlns:prism="clr-namespace:Prism.Mvvm;assembly=Prism.Forms") sets the
    /// view's BindingContext to a new view model: the one registered with RegisterForNavigation&lt;TPage, TViewModel&gt;,
    /// else the type named by the convention ".Views.X" → ".ViewModels.XViewModel"; with neither, nothing changes.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if ((bool?)newValue == true) ViewModelLocationProvider.AutoWireViewModel(bindable);
                });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);
    }

    /// <summary>The view → view model map and the factory that builds view models (set by PrismApplication).</summary>
    internal static class ViewModelLocationProvider
    {
        static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();
        static Func<object, Type, object> factory = (view, type) => Activator.CreateInstance(type);

        internal static void Reset(Func<object, Type, object> viewModelFactory)
        {
            lock (registered) registered.Clear();
            factory = viewModelFactory;
        }

        internal static void Register(Type viewType, Type viewModelType)
        {
            lock (registered) registered[viewType] = viewModelType;
        }

        internal static Type GetViewModelType(Type viewType)
        {
            lock (registered)
                if (registered.TryGetValue(viewType, out var vm)) return vm;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        internal static void AutoWireViewModel(BindableObject view)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null || viewModelType.IsInstanceOfType(view.BindingContext)) return;
            view.BindingContext = factory(view, viewModelType);
        }
    }
}
