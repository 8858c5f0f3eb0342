/*
 * License kinds for the device data model, SingleUser at 0 and Floating at 1.
 */
namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public enum LicenseType
    {
        SingleUser = 0,
        Floating = 1,
    }
}
