/*
 * Sets up the Prism application: the container learns the shared services and the pages it can
 * navigate to, App Center is started when the app starts, and the first screen is opened once
 * initialization ends. Prism calls RegisterTypes before OnInitialized, so the navigation keys used
 * there already exist when the first NavigateAsync runs. A navigation key is the type name of the
 * page registered here, and view models navigate with these strings, such as "ColorPickerPage", so
 * renaming a page class changes its key. Services registered as singletons are built once and
 * handed to each view model whose constructor asks for them.
 */
using Ralvitra.Pages.About;
using Ralvitra.Pages.Base;
using Ralvitra.Pages.Compaction;
using Ralvitra.Pages.Component;
using Ralvitra.Pages.DataCollection;
using Ralvitra.Pages.Hardware;
using Ralvitra.Pages.Home;
using Ralvitra.Pages.License;
using Ralvitra.Pages.Location;
using Ralvitra.Pages.Login;
using Ralvitra.Pages.Map;
using Ralvitra.Pages.Project;
using Ralvitra.Pages.Session;
using Ralvitra.Pages.Settings;
using Ralvitra.Pages.User;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device.AutoConnectService;
using Ralvitra.ViewModels.About;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Compaction;
using Ralvitra.ViewModels.DataCollection;
using Ralvitra.ViewModels.Hardware;
using Ralvitra.ViewModels.Home;
using Ralvitra.ViewModels.License;
using Ralvitra.ViewModels.Location;
using Ralvitra.ViewModels.Login;
using Ralvitra.ViewModels.Map;
using Ralvitra.ViewModels.Project;
using Ralvitra.ViewModels.Sessions;
using Ralvitra.ViewModels.Settings;
using Ralvitra.ViewModels.User;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.Ioc;
using Prism.Plugin.Popups;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Essentials;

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
        /// Runs on the Xamarin.Forms start lifecycle event; base is called first so Prism's own
        /// start handling runs before App Center is set up.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // One string carries a key for each platform, separated by semicolons; App Center uses
            // the entry for the running platform and turns on the Analytics and Crashes services,
            // which the view models report to through Crashes.TrackError.
            AppCenter.Start("uwp=<uwp-app-secret>;" +
                            "android=<android-app-secret>;" +
                            "ios=<ios-app-secret>;",
                typeof(Analytics), typeof(Crashes));

            // Email attachments in Xamarin.Essentials sit behind this experimental flag, which has
            // to be enabled before any email with attachments is composed through Essentials.
            ExperimentalFeatures.Enable("EmailAttachments_Experimental");
        }

        protected override void OnInitialized()
        {
            // InitializeComponent loads the resources declared in App.xaml, so it has to run
            // before the navigation below creates any page that uses them.
            InitializeComponent();

            // The path builds the stack in one call: RalvitraCrearNavigationPage becomes the root
            // and WelcomePage is pushed inside it, both resolved by the keys registered in
            // RegisterTypes.
            NavigationService.NavigateAsync("RalvitraCrearNavigationPage/WelcomePage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One connection provider and one model provider serve the whole app: the provider
            // holds the database locks and the model provider caches the settings rows.
            containerRegistry.RegisterSingleton<ISqLiteConenctionProvider, SqlConnectionProvider>();
            // A singleton is created on first resolve and then reused, so each resolve of
            // IModelProvider, such as in the aggregation settings view models, returns the same
            // instance.
            containerRegistry.RegisterSingleton<IModelProvider, ModelProvider>();
            // The database structure model and the OData model provider are likewise single
            // instances kept for the app's lifetime.
            containerRegistry.RegisterSingleton<IDatabaseStructureModel, DatabaseStructureModel>();
            containerRegistry.RegisterSingleton<IOdataModelProvider, OdataModelProvider>();
            // The auto connect service starts its device loop when it is built, so there is one.
            containerRegistry.RegisterSingleton<IAutoConectService, AutoConectService>();

            // The formula pages are popups, opened on the popup stack.
            containerRegistry.RegisterPopupNavigationService();

            // RegisterForNavigation<TPage, TViewModel> registers the page under its type name and
            // ties the given view model type to it; both navigation page types here use
            // RalvitraNavigationPageViewModel.
            containerRegistry.RegisterForNavigation<RalvitraCrearNavigationPage, RalvitraNavigationPageViewModel>();
            containerRegistry.RegisterForNavigation<RalvitraNavigationPage, RalvitraNavigationPageViewModel>();
            containerRegistry.RegisterForNavigation<RalvitraMasterDetailPage, RalvitraHomeMasterDetailPageViewModel>();
            // These tabbed pages are registered under their type names with no view model type
            // given here.
            containerRegistry.RegisterForNavigation<RalvitraTabbedPage>();
            containerRegistry.RegisterForNavigation<RalvitraAboutTabbedPage>();
            containerRegistry.RegisterForNavigation<RalvitraSettingsTabbedPage>();
            containerRegistry.RegisterForNavigation<WelcomePage, WelcomePageViewModel>();
            containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>();
            containerRegistry.RegisterForNavigation<MapPage, MapPageViewModel>();

            // Project, session and location each get list, info, create and edit pages plus create
            // and edit aggregation pages, all registered the same way.
            containerRegistry.RegisterForNavigation<ProjectsListPage, ProjectsListPageViewModel>();
            containerRegistry.RegisterForNavigation<ProjectInfoPage, ProjectInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateProjectPage, CreateProjectPageViewModel>();
            containerRegistry.RegisterForNavigation<EditProjectPage, EditProjectPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateProjectAggregationPage, CreateProjectAggregationPageViewModel>();
            containerRegistry.RegisterForNavigation<EditProjectAggregationPage, EditProjectAggregationPageViewModel>();

            containerRegistry.RegisterForNavigation<SessionsListPage, SessionsListPageViewModel>();
            containerRegistry.RegisterForNavigation<SessionInfoPage, SessionInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateSessionPage, CreateSessionPageViewModel>();
            containerRegistry.RegisterForNavigation<EditSessionPage, EditSessionPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateSessionAggregationPage, CreateSessionAggregationPageViewModel>();
            containerRegistry.RegisterForNavigation<EditSessionAggregationPage, EditSessionAggregationPageViewModel>();

            containerRegistry.RegisterForNavigation<LocationListPage, LocationListPageViewModel>();
            containerRegistry.RegisterForNavigation<LocationInfoPage, LocationInfoPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateLocationPage, CreateLocationPageViewModel>();
            containerRegistry.RegisterForNavigation<EditLocationPage, EditLocationPageViewModel>();
            containerRegistry.RegisterForNavigation<CreateLocationAggregationPage, CreateLocationAggregationPageViewModel>();
            containerRegistry.RegisterForNavigation<EditLocationAggregationPage, EditLocationAggregationPageViewModel>();
            containerRegistry.RegisterForNavigation<LocationImagesPage, LocationImagesPageViewModel>();
            containerRegistry.RegisterForNavigation<LocationImagePage, LocationImagePageViewModel>();
            containerRegistry.RegisterForNavigation<DataCollectionPage, DataCollectionPageViewModel>();
            containerRegistry.RegisterForNavigation<CompactionInfoPage, CompactionInfoPageViewModel>();

            // Device pairing, information and calibration pages for the hardware section.
            containerRegistry.RegisterForNavigation<PairedDeviceListPage, PairedDeviceListPageViewModel>();
            containerRegistry.RegisterForNavigation<PairDevicePage, PairDevicePageViewModel>();
            containerRegistry.RegisterForNavigation<DeviceInformationPage, DeviceInformationPageViewModel>();
            containerRegistry.RegisterForNavigation<CalibrationPage, CalibrationPageViewModel>();

            containerRegistry.RegisterForNavigation<MainSettingsPage, MainSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<TemplateSettingsPage, TemplateSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<DataAcquisitionSettingsPage, DataAcquisitionSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<MechanicalSettingsPage, MechanicalSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<FormulaSettingsPage, FormulaSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<StatisticsSettingsPage, StatisticsSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<CompactionSettingsPage, CompactionSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<UserSettingsPage, UserSettingsPageViewModel>();
            // These two pages are driven by CreateUserAggregationSettingsPageViewModel and
            // EditUserAggregationSettingsPageViewModel; both navigate to ColorPickerPage,
            // registered just below, and listen for ColorChangedEvent while that page is open.
            containerRegistry.RegisterForNavigation<CreateUserAggregationSettingsPage, CreateUserAggregationSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<EditUserAggregationSettingsPage, EditUserAggregationSettingsPageViewModel>();
            containerRegistry.RegisterForNavigation<ColorPickerPage, ColorPickerPageViewModel>();
            // Five popup pages share the FormulaPopupPageViewModel type, so a change to that view
            // model affects all of them.
            containerRegistry.RegisterForNavigation<FormulaPopupPage, FormulaPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<DeflectionFormulaPopupPage, FormulaPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<DeltaDeflectionFormulaPopupPage, FormulaPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<EmoduliFormulaPopupPage, FormulaPopupPageViewModel>();
            containerRegistry.RegisterForNavigation<TargetCorrectedEmoduliFormulaPopupPage, FormulaPopupPageViewModel>();

            // License listing and license request pages.
            containerRegistry.RegisterForNavigation<LicensesListPage, LicensesListPageViewModel>();
            containerRegistry.RegisterForNavigation<RequestLicensePage, RequestLicensePageViewModel>();

            containerRegistry.RegisterForNavigation<AboutPage>();
            containerRegistry.RegisterForNavigation<PrivacyPolicyPage>();
            // Unlike AboutPage and PrivacyPolicyPage, VersionPage is given its own view model
            // type.
            containerRegistry.RegisterForNavigation<VersionPage, VersionPageViewModel>();
        }
    }
}
