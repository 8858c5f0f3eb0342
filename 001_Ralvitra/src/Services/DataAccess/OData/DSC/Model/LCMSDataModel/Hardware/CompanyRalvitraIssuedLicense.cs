/*
 * License issued to a company; it adds nullable company, device and role ids and its own
 * license-type value.
 */
namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public class CompanyRalvitraIssuedLicense : License
    {
        public int? CompanyId { get; set; }
        public RalvitraLicenseType RalvitraLicenseType { get; set; }
        public int? DeviceId { get; set; }
        public int? RoleId { get; set; }
    }

}
