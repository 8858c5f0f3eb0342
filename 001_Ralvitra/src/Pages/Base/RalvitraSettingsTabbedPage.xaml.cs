/*
 * Tabbed page that titles itself after the selected tab and relays all three Prism navigation
 * callbacks to every child tab. Each tab is called inside its own try block, so an exception from
 * one tab is reported to App Center Crashes and the remaining tabs still get the call.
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
    /// RALVITRA TabbedPage that passes navigation events on to its tabs
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RalvitraSettingsTabbedPage : TabbedPage, INavigationAware
    {
        public RalvitraSettingsTabbedPage()
        {
            InitializeComponent();
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            // Null-conditional because CurrentPage can be null when there are no tabs, and the
            // title then becomes null.
            Title = CurrentPage?.Title;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Children is walked in tab order; with no tabs, nothing is called.
            foreach (var child in Children)
            {
                try
                {
                    PageUtilities.OnNavigatedFrom(child, parameters);
                }
                catch (Exception e)
                {
                    // Reported, not rethrown, so the loop carries on with the next tab.
                    Crashes.TrackError(e);
                }
            }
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

        public void OnNavigatingTo(INavigationParameters parameters)
        {
            foreach (var child in Children)
            {
                try
                {
                    PageUtilities.OnNavigatingTo(child, parameters);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }
    }
}
