/*
 * Abstract base for hardware records: a numeric key, a GUID kept as a string, a serial number and
 * an optional owner id.
 */
namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public abstract class HardwareDefinition
    {
        public int HardwareDefinitionId { get; set; }
        public string Guid { get; set; }
        public string SerialNumber { get; set; }
        public int? OwnedById { get; set; }
    }
}
