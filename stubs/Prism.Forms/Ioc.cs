// Stand-in for Prism.Forms / Prism.Unity.Forms (Prism, Prism.Ioc, Prism.Unity, Prism.AppModel): the
// container abstraction over Unity 5, the registration calls the App makes, and PrismApplication, which
// builds the container, lets the platform and the App register their types, and starts the App.
using System;
using System.Linq;
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>The platform head's registrations, run before the App's own RegisterTypes.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>Told whether it is the selected tab of a TabbedPage (on the page or its view model).</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Prism.AppModel
{
    /// <summary>A page or view model on screen (the visible page, its tabs and popups) hears of OnSleep / OnResume.</summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        /// <summary>Makes the page reachable by NavigateAsync under name (default: its class name); it keeps its own BindingContext.</summary>
        public static void RegisterForNavigation<TPage>(this IContainerRegistry registry, string name = null) where TPage : Page
            => NavigationRegistry.Register(name ?? typeof(TPage).Name, typeof(TPage), null);

        /// <summary>As above, and each page made by navigation gets a new TViewModel as BindingContext.</summary>
        public static void RegisterForNavigation<TPage, TViewModel>(this IContainerRegistry registry, string name = null) where TPage : Page
            => NavigationRegistry.Register(name ?? typeof(TPage).Name, typeof(TPage), typeof(TViewModel));

        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }
}

namespace Prism.Unity
{
    /// <summary>IContainerRegistry and IContainerProvider on one IUnityContainer.</summary>
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public UnityContainerExtension(IUnityContainer container) { Instance = container; }

        public IUnityContainer Instance { get; }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to, null, new TransientLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, null, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, null, instance, new ContainerControlledLifetimeManager());
            return this;
        }

        public object Resolve(Type type) => Instance.Resolve(type, null);

        /// <summary>Resolves a type, handing the given objects to its own constructor parameters of those types.</summary>
        internal object Resolve(Type type, params (Type Type, object Value)[] parameters)
            => Instance.Resolve(type, null, parameters.Select(p => new ParameterOverride(p.Type, p.Value).OnType(type)).ToArray());
    }

    /// <summary>
    /// A Xamarin.Forms Application on a Unity container. The constructor creates the container, registers
    /// IEventAggregator (one), ILoggerFacade (stderr), INavigationService (one per page), IPageDialogService,
    /// IContainerRegistry/IContainerProvider/IUnityContainer and the Application itself, then runs
    /// initializer.RegisterTypes, RegisterTypes and OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        readonly UnityContainerExtension containerExtension;

        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            containerExtension = new UnityContainerExtension(new UnityContainer());
            NavigationRegistry.Clear();
            ViewModelLocationProvider.Reset(CreateViewModel);

            IContainerRegistry registry = containerExtension;
            registry.RegisterInstance(typeof(IContainerRegistry), containerExtension);
            registry.RegisterInstance(typeof(IContainerProvider), containerExtension);
            registry.RegisterInstance(typeof(Application), this);
            registry.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            registry.RegisterSingleton(typeof(ILoggerFacade), typeof(TextLogger));
            registry.Register(typeof(INavigationService), typeof(PageNavigationService));
            registry.Register(typeof(IPageDialogService), typeof(PageDialogService));

            initializer?.RegisterTypes(registry);
            RegisterTypes(registry);

            NavigationService = CreateNavigationService(null);
            OnInitialized();
        }

        public IContainerProvider Container => containerExtension;

        /// <summary>Bound to the application: relative paths go from MainPage, "/" paths replace it.</summary>
        public INavigationService NavigationService { get; protected set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnResume()
        {
            base.OnResume();
            foreach (var page in PageUtilities.PagesOnScreen(this)) PageUtilities.InvokeOnPageAndViewModel<IApplicationLifecycleAware>(page, a => a.OnResume());
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            foreach (var page in PageUtilities.PagesOnScreen(this)) PageUtilities.InvokeOnPageAndViewModel<IApplicationLifecycleAware>(page, a => a.OnSleep());
        }

        /// <summary>A navigation service (and dialog service) bound to the page, for that page's view model.</summary>
        internal INavigationService CreateNavigationService(Page page)
        {
            var service = containerExtension.Resolve<INavigationService>();
            if (service is PageNavigationService pageService) pageService.Page = page;
            return service;
        }

        object CreateViewModel(object view, Type viewModelType)
        {
            var page = view as Page;
            var dialogs = containerExtension.Resolve<IPageDialogService>();
            if (dialogs is PageDialogService pageDialogs) pageDialogs.Page = page;
            return containerExtension.Resolve(viewModelType,
                (typeof(INavigationService), CreateNavigationService(page)),
                (typeof(IPageDialogService), dialogs));
        }
    }
}
