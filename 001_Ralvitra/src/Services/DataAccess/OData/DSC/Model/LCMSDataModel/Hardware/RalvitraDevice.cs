/*
 * Device record that extends the hardware base with four optional sensor slots, one load cell and
 * three geophones. Each slot is held both as a nullable id and as the related SensorDefinition
 * object, and the device also carries the licenses issued to it.
 */
using System.Collections.Generic;

namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public class RalvitraDevice : HardwareDefinition
    {
        public int? LoadCellId { get; set; }
        public SensorDefinition LoadCell { get; set; }

        public int? GeophoneOneId { get; set; }
        public SensorDefinition GeophoneOne { get; set; }

        public int? GeophoneTwoId { get; set; }
        public SensorDefinition GeophoneTwo { get; set; }

        public int? GeophoneThreeId { get; set; }
        public SensorDefinition GeophoneThree { get; set; }

        public ICollection<CompanyRalvitraIssuedLicense> Licenses { get; set; }
    }
}
