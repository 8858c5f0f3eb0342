using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware;


namespace Ralvitra.Services.DataAccess
{
    /// <summary>
    /// Read-only access to device records from the OData service. The properties expressions select
    /// related data to expand.
    /// </summary>
    public interface IOdataModelProvider
    {
        /// <summary>
        /// Gets a devices
        /// </summary>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<List<RalvitraDevice>> GetDevices(params Expression<Func<RalvitraDevice, object>>[] properties);

        /// <summary>
        /// Gets a device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        Task<RalvitraDevice> GetDevice(int deviceId, params Expression<Func<RalvitraDevice, object>>[] properties);

    }
}
