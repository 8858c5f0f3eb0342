/*
 * View model for editing device calibration. It holds the load cell offset and gain and, for each
 * of three geophones, a serial number, resonance frequency, damping, channel offset and gain, all
 * as strings for text entry. Two commands write the values, one for the load cell and one for the
 * geophones.
 */
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Ralvitra.Model.Hardware;

namespace Ralvitra.ViewModels.Hardware
{
	public interface ICalibrationPageViewModel : IBasePageViewModel
	{
		DelegateCommand SetLoadcellCalibrationCommand { get; }
		DelegateCommand SetCalibrationCommand { get; }
		int GeophoneIndex { get; set; }
		string CalibrationCode { get; set; }
		/// <summary>
		/// These flags mark which of the two calibration parts is to be updated.
		/// </summary>
		bool UpdateLCellCalibration { get; set; }
		bool UpdateLGeoCalibration { get; set; }

		string SelectedGeoOffset { get; set; }
		string SelectedGeoGain { get; set; }
		string LoadcellOffset { get; set; }
		string LoadcellGain { get; set; }
		string GeophoneOneSerialNumber { get; set; }
		string GeophoneOneResonanceFrequency { get; set; }
		string GeophoneOneDamping { get; set; }
		string GeophoneOneChannelOffset { get; set; }
		string GeophoneOneGain { get; set; }

		string GeophoneTwoSerialNumber { get; set; }
		string GeophoneTwoResonanceFrequency { get; set; }
		string GeophoneTwoDamping { get; set; }
		string GeophoneTwoChannelOffset { get; set; }
		string GeophoneTwoGain { get; set; }

		string GeophoneThreeSerialNumber { get; set; }
		string GeophoneThreeResonanceFrequency { get; set; }
		string GeophoneThreeDamping { get; set; }
		string GeophoneThreeChannelOffset { get; set; }
		string GeophoneThreeGain { get; set; }

		PairedEquipment Equipment { get; set; }

	}
}
