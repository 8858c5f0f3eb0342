/*
 * Load cell is 1 and geophone is 2, so the default value 0 has no name.
 */
namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
	public enum SensorConfigurationType
	{
		RalvitraLaodcell = 1,
		RalvitraGeophone = 2
	}
}
