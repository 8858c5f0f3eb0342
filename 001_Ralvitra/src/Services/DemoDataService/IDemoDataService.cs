using System.Threading.Tasks;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device;

namespace Ralvitra.Services.DemoDataService
{
    /// <summary>
    /// Demo data service
    /// </summary>
    public interface IDemoDataService
    {
        /// <summary>
        /// Initializes demo data
        /// </summary>
        /// <param name="service"></param>
        /// <param name="storageModel"></param>
        /// <returns></returns>
        Task<bool> InitDemoData(IBleService service, IModelProvider storageModel);
    }
}
