/*
 * Tabbed page that titles itself after the selected tab and forwards only Prism's navigated-to
 * callback to its tabs. A failure in one tab is logged to App Center Crashes, so the other tabs
 * are still reached.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Base
{

    /// <summary>
    /// RALVITRA TabbedPage that passes navigation to its tabs
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RalvitraTabbedPage : TabbedPage, INavigationAware
    {
        public RalvitraTabbedPage()
        {
            InitializeComponent();
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            Title = CurrentPage?.Title;
        }
        
        /// <summary>
        /// Tabs get no navigated-from call from this page.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            foreach (var child in Children)
            {
                try
                {
                    PageUtilities.OnNavigatedTo(child, parameters);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Tabs get no navigating-to call either, so OnNavigatedTo is the only navigation callback
        /// they receive through this page.
        /// </summary>
        public void OnNavigatingTo(INavigationParameters parameters)
        {
            // do nothing
        }
    }
}
