/*
 * One stored configuration of a sensor: a description, a timestamp, a configuration type, the
 * owning sensor held both by id and as an object, and the raw configuration bytes.
 */
using System;

namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public class SensorConfiguration
    {
        public int SensorConfigurationId { get; set; }
        public string Description { get; set; }
        public DateTime TimeStamp { get; set; }
        public SensorConfigurationType ConfigurationType { get; set; }
        public int? SensorId { get; set; }
        public SensorDefinition Sensor { get; set; }
        public byte[] Configuration { get; set; }

    }
}
