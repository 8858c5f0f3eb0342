/*
 * Gives tabbed-page view models a bindable base that Prism can drive. Title, SubTitle and Icon
 * notify bindings through SetProperty. The navigation and Destroy hooks are empty virtual methods
 * for subclasses to override. Setting IsActive to a new value raises IsActiveChanged.
 */
using System;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace Ralvitra.ViewModels.Base
{
    public class BaseTabbedPageViewModel : BindableBase, IBaseTabbedPageViewModel, INavigationAware, INavigatingAware, IActiveAware, IDestructible
    {
        private string title;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        private string subTitle;
        public string SubTitle
        {
            get => subTitle;
            set => SetProperty(ref subTitle, value);
        }

        private string icon;
        public string Icon
        {
            get => icon;
            set => SetProperty(ref icon, value);
        }

        /// <summary>
        /// A plain auto-property: unlike the properties around it, setting it raises no change
        /// notification.
        /// </summary>
        public bool HasInitialized { get; set; }

        private bool isActive;
        public bool IsActive
        {
            get => isActive;
            // SetProperty runs OnIsActiveChanged only when the value really changes, so assigning
            // the current value raises no event.
            set => SetProperty(ref isActive, value, OnIsActiveChanged);
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public event EventHandler IsActiveChanged;

        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Subclasses that override this must call the base method, or IsActiveChanged stops
        /// firing.
        /// </summary>
        protected virtual void OnIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Navigation

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        #endregion
    }
}
