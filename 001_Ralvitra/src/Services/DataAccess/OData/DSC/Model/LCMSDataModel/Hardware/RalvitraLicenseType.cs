/*
 * Free at 0 and Pro at 1, both with explicit values.
 */
namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
	public enum RalvitraLicenseType
	{
		Free = 0,
		Pro = 1,
	}
}
