/*
 * Sensor record with a serial number and a type. LatestSensorConfiguration holds a nullable int,
 * not an object, while ConfigurationHistory lists the sensor's SensorConfiguration entries.
 */
using System.Collections.Generic;

namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public class SensorDefinition
    {
        public int SensorDefinitionId { get; set; }
        public string SerialNumber { get; set; }
        public SensorDefinitionType SensorType { get; set; }
        public int? LatestSensorConfiguration { get; set; }
        public List<SensorConfiguration> ConfigurationHistory { get; set; }
    }
}
