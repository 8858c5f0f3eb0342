using Ralvitra.Model.Hardware.Globals;

namespace Ralvitra.Model.Hardware.Contracts
{
    /// <summary>
    /// Data model
    /// </summary>
    public interface IRalvitraDataModel
    {
        /// <summary>
        /// Aggregates the device parameter blocks read from or written to the equipment. Each
        /// property can be replaced as a whole.
        /// </summary>
        CalibrationParameters Calibration { get; set; }

        /// <summary>
        /// Fully qualified as Globals.Drop to avoid a clash with the Ralvitra.Model.Drop namespace.
        /// </summary>
        Globals.Drop Drop { get; set; }

        FactoryParameters FactoryParameters { get; set; }

        FileParameters FileParameters { get; set; }

        ProgramParameters ProgramParameters { get; set; }

        UserSettings UserSettings { get; set; }
    }
}
