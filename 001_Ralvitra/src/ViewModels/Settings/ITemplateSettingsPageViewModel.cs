/*
 * Declares a template settings view model with an AppSettings object, a list of unit names with a
 * selected index, a saving flag and a save command.
 */
using Ralvitra.Model.App;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.ObjectModel;

namespace Ralvitra.ViewModels.Settings
{
    public interface ITemplateSettingsPageViewModel : IBasePageViewModel
    {
        AppSettings TemplateSettings { get; set; }
        /// <summary>
        /// The selection is an int index into AvailableUnits rather than a value, and keeping it in
        /// range is left to implementers.
        /// </summary>
        int SelectedUnitIndex { get; set; }
        ObservableCollection<string> AvailableUnits { get; set; }
        bool SavingSettings { get; set; }
        DelegateCommand SaveSettingsTapped { get; }
    }
}
