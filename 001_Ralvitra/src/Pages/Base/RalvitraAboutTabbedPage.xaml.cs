/*
 * Tab container that keeps its own title in step with the selected tab and relays Prism navigation
 * callbacks to every child page, reporting any child's exception to App Center instead of letting
 * it stop the relay.
 */
using Microsoft.AppCenter.Crashes;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Base
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RalvitraAboutTabbedPage : Xamarin.Forms.TabbedPage, INavigationAware
    {
        public RalvitraAboutTabbedPage()
        {
            InitializeComponent();
        }

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();
			// The null-conditional leaves the title null while no tab is selected.
			Title = CurrentPage?.Title;
		}

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
			foreach (var page in this.Children)
			{
				// Each child gets its own try, so one failing tab doesn't keep the later tabs from
				// receiving the event.
				try
				{
					PageUtilities.OnNavigatedFrom(page, parameters);
				}
				catch (Exception exception)
				{
					Crashes.TrackError(exception);
				}
			}
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			foreach (var page in this.Children)
			{
				try
				{
					PageUtilities.OnNavigatedTo(page, parameters);
				}
				catch (Exception exception)
				{
					Crashes.TrackError(exception);
				}
			}
		}

		public void OnNavigatingTo(INavigationParameters parameters)
		{
			foreach (var page in this.Children)
			{
				try
				{
					PageUtilities.OnNavigatingTo(page, parameters);
				}
				catch (Exception exception)
				{
					Crashes.TrackError(exception);
				}
			}
		}
	}
}
