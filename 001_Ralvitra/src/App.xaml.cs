using FFImageLoading;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.Settings;
using Ralvitra.Views.Berlese;
using Ralvitra.Views.Project;
using Ralvitra.Views.Sample;
using Ralvitra.Views.Statistics;
using Ralvitra.Views.User;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Prism.Unity;
using Xamarin.Forms;
using Ralvitra.Views;
using Ralvitra.ViewModels;
using Ralvitra.Views.Location;
using Length = Ralvitra.Model.Settings.Length;
using Xamarin.Essentials;
using Ralvitra.Helpers;
using Ralvitra.Services;
using Ralvitra.Services.Sensors;
using Ralvitra.Services.DataInterpretation;
using Ralvitra.Services.ConnectionSettings;
using Ralvitra.Views.Common;
using Ralvitra.Services.Language;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Localization.Internal;
using RalvitraDatabase;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging.Abstractions;
using Ralvitra.Helpers.Logging;

namespace Ralvitra
{
    public partial class App : PrismApplication
    {
        /*
         * NOTE:
         * The Xamarin.Forms Previewer in Visual Studio for Mac currently requires a
         * public parameterless constructor for Application classes
         */
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        /// <summary>
        /// Starts App Center and enables the experimental e-mail attachments feature each time the
        /// app starts, after the Prism base start-up has run.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // One key string serves every platform; App Center picks the entry for the running
            // platform. Analytics and Crashes must be listed here, or the Crashes.TrackError calls
            // in the view models report nothing.
            AppCenter.Start("uwp=<uwp-app-secret>;" +
                            "android=<android-app-secret>;" +
                            "ios=<ios-app-secret>;",
                typeof(Analytics), typeof(Crashes));

            // This must be switched on before any e-mail with attachments is composed through
            // Xamarin.Essentials, so it is set here at start-up.
            ExperimentalFeatures.Enable("EmailAttachments_Experimental");
        }

        /// <summary>
        /// Runs after RegisterTypes, so every page named in the navigation path below is already
        /// registered.
        /// </summary>
        protected override void OnInitialized()
        {
            // The XAML resources must be loaded before the first page is built, as pages may refer
            // to them.
            InitializeComponent();

            // The path is resolved segment by segment against registered names: the navigation
            // page is created first and the welcome page is pushed inside it. A segment that is
            // not registered fails this call.
            NavigationService.NavigateAsync("RalvitraCrearNavigationPage/WelcomePage");
        }

        /// <summary>
        /// Only types registered here can be resolved by navigation name or dialog name. Pages
        /// registered without a view model fall back to Prism's naming convention, or bind to no
        /// view model.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The log validator is a singleton, so all consumers share one instance.
            containerRegistry.RegisterSingleton<ILogValidator, LogValidator>();

            // The localizer types are transient, but the resource-name cache is one shared
            // instance, so resource lookups are cached across every localizer built.
            containerRegistry.Register<IStringLocalizer, StringLocalizer<object>>();
            containerRegistry.Register<IStringLocalizerFactory, StringLocalizerFactory>();
            containerRegistry.RegisterInstance<IResourceNamesCache>(new ResourceNamesCache());

            // Services below are transient: each resolution gets a new instance.
            containerRegistry.Register<IDialogService, DialogService>();
            containerRegistry.Register<IUserInteractionService, UserInteractionService>();
            containerRegistry.Register<IAppLanguageService, AppLanguageService>();
            containerRegistry.Register<ILocalizedRandomStringProvider, LocalizedRandomStringProvider>();
            containerRegistry.Register<IValidationService, ValidationService>();

            // Each page is registered under its class name, and that name is the string passed to
            // NavigateAsync, for example "ColorPickerPage" from the statistics editors. Renaming a
            // page class changes its navigation key.
            containerRegistry.RegisterForNavigation<RalvitraCrearNavigationPage>();
            containerRegistry.RegisterForNavigation<Views.Project.ProjectMenuPage, ProjectMenuPageViewModel>();
            containerRegistry.RegisterForNavigation<ProjectSettingsPage, ProjectSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ProjectStatisticsPage, ProjectStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseMenuPage, BerleseMenuPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseListPage, BerleseListPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseDetailPage, BerleseDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseConfigPage, BerleseConfigPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateBerleseStatisticsPage, CreateBerleseStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<EditBerleseStatisticsPage, EditBerleseStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseStatisticsPage, BerleseStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseCalibratingPage, BerleseCalibratingPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseMapPage, BerleseMapPageViewModel>();
            containerRegistry.RegisterForNavigation<SampleMenuPage, SampleMenuPageViewModel>();
            containerRegistry.RegisterForNavigation<SampleListPage, SampleListPageViewModel>();
            containerRegistry.RegisterForNavigation<SampleDetailPage, SampleDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<SampleMapPage>();
            containerRegistry.RegisterForNavigation<SampleStatisticsPage, SampleStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateSampleStatisticsPage, CreateSampleStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<EditSampleStatisticsPage, EditSampleStatisticsPageViewModel>();
            containerRegistry.RegisterForNavigation<UserSettingsPage, UserSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<UnitSettingsPage, UnitSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ExportPage, ExportPageViewModel>();
            containerRegistry.RegisterForNavigation<ImportPage, ImportPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.User.ColorPickerPage, ColorPickerPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateUserAggregationSettingsPage, ViewModels.User.CreateUserAggregationSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<EditUserAggregationSettingsPage, ViewModels.User.EditUserAggregationSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<TimePickerPage, TimePickerPageViewModel>();
            // LocationPage is registered again further down with a namespace-qualified type; the
            // later registration for the same name takes effect.
            containerRegistry.RegisterForNavigation<LocationPage, LocationPageViewModel>();
            containerRegistry.RegisterForNavigation<DownloaderPage, DownloaderPageViewModel>();
            containerRegistry.RegisterForNavigation<BtAccessPointsPage, BtAccessPointsPageViewModel>();
            containerRegistry.RegisterForNavigation<AutoUpdateSettingsPage, AutoUpdateSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<CalibrateGpsPage, CalibrateGpsPageViewModel>();
            containerRegistry.RegisterForNavigation<LoadingPopupPage>();
            // Dialogs are opened through IDialogService by name, not through navigation.
            containerRegistry.RegisterDialog<MessageDialog, MessageDialogViewModel>();
            containerRegistry.RegisterDialog<DialogInput, DialogInputViewModel>();
            containerRegistry.RegisterForNavigation<WelcomePage, WelcomePageViewModel>();
            containerRegistry.RegisterForNavigation<SignInPage, SignInPageViewModel>();
            containerRegistry.RegisterForNavigation<SignUpPage, SignUpPageViewModel>();
            containerRegistry.RegisterForNavigation<ChooseLanguagePage, ChooseLanguagePageViewModel>();
            containerRegistry.RegisterForNavigation<ResetPasswordPage, ResetPasswordPageViewModel>();
            containerRegistry.RegisterForNavigation<AccountSettingsPage, AccountSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<MapPage, MapPageViewModel>();
            containerRegistry.RegisterForNavigation<MapSettingsPage, MapSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<MapViewSettingsPage, MapViewSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.User.SettingsPage, SettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<AddDeviceToProjectPage, AddDeviceToProjectPageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceAddMethodPage, DeviceAddMethodPageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectionSettingsPage, ConnectionSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ConnectionSettingsDetailsPage, ConnectionSettingsDetailsPageViewModel>();
            containerRegistry.RegisterForNavigation<Pages.ProjectPage, ProjectPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseMappingPage, BerleseMappingPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseAggregatePage, BerleseAggregatePageViewModel>();
            containerRegistry.RegisterForNavigation<BertlestModalAggregateMenu, BertlestModalAggregateMenuViewModel>();
            containerRegistry.RegisterForNavigation<OverviewPage, OverviewPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseModalPage, BerleseModalPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseAggregateModalPage, BerleseAggregateModalPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateLocationPage, CreateLocationPageViewModel>();
            containerRegistry.RegisterForNavigation<EditLocationPage, EditLocationPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Location.ChooseLocationPage, ChooseLocationPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseResultsPage, BerleseResultsPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseSingleResultPage, BerleseSingleResultPageViewModel>();
            containerRegistry.RegisterForNavigation<BerleseResultResultDisplayPage, BerleseResultResultDisplayPageViewModel>();
            containerRegistry.RegisterForNavigation<Views.Location.LocationPage, LocationPageViewModel>();
            containerRegistry.RegisterDialog<LocationSettingsDialog, LocationSettingsDialogViewModel>();
        }
    }
}
