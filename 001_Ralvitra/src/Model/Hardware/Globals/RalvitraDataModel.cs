/*
 * Groups one instance each of the drop record and the factory, program, user, calibration and file
 * parameter objects, all created when the model is constructed so none starts null.
 */
using Ralvitra.Model.Hardware.Contracts;

namespace Ralvitra.Model.Hardware.Globals
{
    public class RalvitraDataModel : IRalvitraDataModel
    {
        public Drop Drop { get; set; } = new Drop();
        public FactoryParameters FactoryParameters { get; set; } = new FactoryParameters();
        public ProgramParameters ProgramParameters { get; set; } = new ProgramParameters();
        public UserSettings UserSettings { get; set; } = new UserSettings();
        public CalibrationParameters Calibration { get; set; } = new CalibrationParameters();
        public FileParameters FileParameters { get; set; } = new FileParameters();
    }
}
