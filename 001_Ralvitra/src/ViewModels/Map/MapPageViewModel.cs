/*
 * Holds the state a map page binds to: a pin collection, a model provider and a project, both of
 * which can be set from outside. Pins start as an empty collection, and replacing the collection
 * goes through SetProperty.
 */
using Ralvitra.Services.DataAccess;
using Prism.Logging;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;
using Ralvitra.ViewModels.Base;

using Map = Xamarin.Forms.Maps.Map;

namespace Ralvitra.ViewModels.Map
{
    public class MapPageViewModel : BasePageViewModel, IMapPageViewModel
    {
        #region Fields 
        private ObservableCollection<Pin> mapPins;
        #endregion

        private ILoggerFacade logger;
        #region Const 
        public MapPageViewModel(IModelProvider modelProvider, ILoggerFacade logger)
        {
            ModelProvider = modelProvider;
            this.logger = logger;
            // Starts empty, so a binding reads a collection rather than null before any pin is
            // added.
            this.MapPins = new ObservableCollection<Pin>();
        }
        #endregion

        #region Methods 

        #endregion

        #region BasePageViewModel 


        #endregion

        #region Properties 
        public Model.Project.Project Project { get; set; }
        public IModelProvider ModelProvider { get; set; }
        public ObservableCollection<Pin> MapPins
        {
            get => mapPins;
            set => SetProperty(ref mapPins, value);
        }
        #endregion

        #region Commands 


        #endregion
    }
}
