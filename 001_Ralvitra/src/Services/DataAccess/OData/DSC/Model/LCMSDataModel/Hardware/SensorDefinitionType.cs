/*
 * Sensor definition kinds numbered from 1, so the default value 0 has no name.
 */
namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public enum SensorDefinitionType
    {
        RalvitraLoadCell = 1,
        RalvitraGeophone = 2
    }
}
