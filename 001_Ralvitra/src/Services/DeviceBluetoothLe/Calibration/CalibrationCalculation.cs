/*
 * Turns raw device data into a finished drop result. ExtractMeasurment parses a device response
 * into a RawMeasurment holding one load-cell signal, three geophone signals and two reference
 * values; the response is read either as fixed 8-byte frames or as a bit stream of delta codes.
 * CreateDrop then does three things: it scales the load signal to pressure, turns each geophone
 * signal into deflection through GetDeflectionFromGeophone using that sensor's resonance and
 * damping from the calibration, and derives peaks, moduli and pulse duration into a RalvitraDrop.
 * Decrypt unpacks a text key into a resonance frequency and damping pair, and CreateFilterCoef
 * builds second-order coefficients from such a pair. All members are static and share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralvitra.AppResources;
using Ralvitra.Library;
using Ralvitra.Library.DataTypes;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Settings;
using Ralvitra.Services.DeviceBluetoothLe.Commands;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.DeviceBluetoothLe.Tokens;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.Services.DeviceBluetoothLe.Calibration
{
	public class CalibrationCalculation
	{
		/// <summary>
		/// Each pair of characters builds one byte, so up to 8 characters fill the four bytes that
		/// hold two 16-bit values, the first being ton and the second res. A shorter string leaves
		/// the remaining bytes zero. Any exception, such as a null string or more than 8 characters
		/// overrunning the 4-byte array, is reported to Crashes and yields (0, 0, false).
		/// </summary>
		public static (double f0, double h, bool isValid) Decrypt(string encryptedString)
		{


			try
			{
				var decodedArray = new byte[4];
				// Read key
				for (int i = 0; i < encryptedString.Length; i++)
				{
					// Read value of key
					byte? charValue = BitConverter.GetBytes(encryptedString[i])[0];

					// The mask 30 keeps only bits 1 to 4 of the character's low byte, so each
					// character carries four bits.
					charValue &= 30;

					// A character at an even index is shifted left by 3 into bits 4 to 7, and the
					// odd one after it is shifted right by 1 into bits 0 to 3; for example, a
					// masked value of 30 becomes 240 or 15.
					if (i % 2 == 0)
					{
						charValue <<= 3;
					}
					else
					{
						charValue >>= 1;
					}

					// The two nibbles never overlap, so adding them acts like OR; i / 2 puts
					// characters 0 and 1 into byte 0, characters 2 and 3 into byte 1, and so on.
					decodedArray[i / 2] += (byte)charValue;

				}

				// The first byte of each pair is the high byte. On a little-endian host the pairs
				// are swapped so that ToInt16 reads them that way; a big-endian host reads them as
				// they are.
				if (BitConverter.IsLittleEndian)
				{
					byte? tempByte = decodedArray[0];
					decodedArray[0] = decodedArray[1];
					decodedArray[1] = (byte)tempByte;

					tempByte = decodedArray[2];
					decodedArray[2] = decodedArray[3];
					decodedArray[3] = (byte)tempByte;
				}

				var ton = BitConverter.ToInt16(decodedArray, 0);
				var res = BitConverter.ToInt16(decodedArray, 2);

				// Calculation taken from specification
				double resonance = 0;
				// A res of 1 or less, including a negative one, leaves resonance at 0, which makes
				// both frequency and damping 0 while isValid stays true. Example: res 1342 gives
				// sqrt(1342 / 1.3422) ≈ 31.62 and a frequency of 31.62 / (2π) ≈ 5.03; with ton
				// 3316 the damping is 3316 / (31.62 × 104.857) ≈ 1.0. Convert.ToSingle rounds each
				// step to float precision.
				if (res > 1)
				{
					resonance = Convert.ToSingle(Math.Sqrt(res / 1.3422));
				}

				var resonanceFrequency = Convert.ToSingle(resonance / (2 * Math.PI));

				var d = 0.0;

				if (resonance > 0)
				{
					d = Convert.ToSingle(ton / (resonance * 104.857));
				}

				return (resonanceFrequency, d, true);
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
			return (0, 0, false);

		}


		/// <summary>
		/// T is the cotangent of π·fr / 4000, and the A terms are divided by T²; B is always 1, -2,
		/// 1. Example: fr 1000 gives tan(π/4) = 1, so T = 1, and a dampening of 0.7 gives A = [3.4,
		/// 0, 0.6]. An fr of 0 makes T infinite and every A value NaN.
		/// </summary>
		public static (double[], double[]) CreateFilterCoef(double resonanceFrequency, double dampening)
		{
			// Create normal calculations
			var samplingRate = 4000.0;
			var calcFr = resonanceFrequency;
			var d = dampening;
			double[] A = new double[3];
			double[] B = new double[3];

			var T = 1 / Math.Tan(Math.PI * calcFr / samplingRate);

			var divider = Math.Pow(T, 2);
			A[0] = (1 + 2 * d * T + Math.Pow(T, 2)) / divider;
			A[1] = ((2 - 2 * Math.Pow(T, 2))) / divider;
			A[2] = (1 - 2 * d * T + Math.Pow(T, 2)) / divider;

			B[0] = 1;
			B[1] = -2;
			B[2] = 1;

			return (A, B);
		}


		/// <summary>
		/// The geophone signal is integrated once (v) and twice (x). The terms 2·ωr·d·v and ωr²·x
		/// are added to the raw signal to undo a second-order sensor response with natural
		/// frequency fr in Hz and damping d. The final integration turns that corrected sum into
		/// deflection.
		/// </summary>
		public static Signal GetDeflectionFromGeophone(Signal geophone, double fr, double d)
		{

			var vSensor = Curve.Integrate(geophone);
			var xSensor = Curve.Integrate(vSensor);

			// Make angular freq
			var wr = fr * 2.0 * Math.PI;

			return Curve.Integrate(geophone + 2 * wr * d * vSensor + wr * wr * xSensor);
		}

		/// <summary>
		/// The calibration's geo arrays are read at indexes 0 to 2, so each needs at least three
		/// entries.
		/// </summary>
		public static RalvitraDrop CreateDrop(
			RawMeasurment measurement,
			RalvitraDropSettings dropSettings,
			UserCalculationSettings calculationSettings,
			Services.DeviceBluetoothLe.Device.Calibration calibration
		)
		{
			var result = new RalvitraDrop()
			{
				Measurments = new List<RalvitraDropMeasurement>(),
			};
			var sensorOneResonanceFrequency = calibration.GeoResonanceFrequency[0];
			var sensorOneDampning = calibration.GeoDamping[0];

			var sensorTwoResonanceFrequency = calibration.GeoResonanceFrequency[1];
			var sensorTwoDampning = calibration.GeoDamping[1];

			var sensorThreeResonanceFrequency = calibration.GeoResonanceFrequency[2];
			var sensorThreeDampning = calibration.GeoDamping[2];


			double[] Press;

			// With both reference readings away from zero, the load cell is scaled by the shunt
			// step: ForceSlope / |shunted − unshunted|, divided by the plate area in m² from a
			// radius in mm. Each sample is then offset by the unshunted reading. Example:
			// ForceSlope 1000, references 1200 and 200 and a radius of 150 mm give 1000 / 1000 /
			// 0.0707 ≈ 14.15, so a sample of 700 becomes 500 × 14.15 ≈ 7074. Equal nonzero
			// references make the step 0 and the slope infinite.
			if (Math.Abs(measurement.ShuntedRefValue) > 0.0001 && Math.Abs(measurement.UnshuntedRefValue) > 0.0001)
			{
				var unshutedShuntDiff = Math.Abs(measurement.ShuntedRefValue - measurement.UnshuntedRefValue);
				var adjustedSlope = calibration.ForceSlope / unshutedShuntDiff;
				adjustedSlope = adjustedSlope / (Math.Pow(dropSettings.LoadPlateRadius / 1000.0, 2) * Math.PI);

				Press = measurement.LoadCellSignal.Samples
					.Select(v => (v - measurement.UnshuntedRefValue) * adjustedSlope)
					.ToArray();
			}
			else
			{
				// Otherwise a plain linear map is used, with no division by plate area.
				Press = measurement.LoadCellSignal.Samples
					.Select(v => (v * calibration.ForceSlope - calibration.ForceOffset))
					.ToArray();

			}



			// Press.Max throws on an empty signal, and nothing here catches it. peakF turns the
			// peak back into force using the same plate area.
			var peakPress = Press.Max();
			var peakF = peakPress * (Math.PI * Math.Pow((dropSettings.LoadPlateRadius / 1000.0), 2));

			// Integration
			var xSensorOneTemp = CalibrationCalculation.GetDeflectionFromGeophone(
				new Signal(
					measurement.GeophoneOneSignal.Samples
					.Select(v => ((v * calibration.GeoSlope[0]) - calibration.GeoOffset[0]) * AppConfiguration.RalvitraAdcSensetivity)
					.ToArray(),
					measurement.GeophoneOneSignal.SampleInterval),
				sensorOneResonanceFrequency,
				sensorOneDampning);




			// Each geophone sample is mapped with that sensor's own slope and offset and scaled by
			// the ADC sensitivity before integration. Min takes the most negative deflection as
			// the peak; a signal that never drops below zero yields its smallest positive value.
			var peakDeflectionSensorOne = xSensorOneTemp.Samples.Min();


			var xSensorTwoTemp = CalibrationCalculation.GetDeflectionFromGeophone(
				new Signal(
					measurement.GeophoneTwoSignal.Samples
					.Select(v => ((v * calibration.GeoSlope[1]) - calibration.GeoOffset[1]) * AppConfiguration.RalvitraAdcSensetivity)
					.ToArray(),
				measurement.GeophoneTwoSignal.SampleInterval),
				sensorTwoResonanceFrequency,
				sensorTwoDampning);

			var peakDeflectionSensorTwo = xSensorTwoTemp.Samples.Min();

			var xDSensorThreeTemp = CalibrationCalculation.GetDeflectionFromGeophone(
				new Signal(
					measurement.GeophoneThreeSignal.Samples
					.Select(v => ((v * calibration.GeoSlope[2]) - calibration.GeoOffset[2]) * AppConfiguration.RalvitraAdcSensetivity)
					.ToArray(),
				measurement.GeophoneThreeSignal.SampleInterval),
				sensorThreeResonanceFrequency,
				sensorThreeDampning);

			var peakDeflectionSensorThree = xDSensorThreeTemp.Samples.Min();


			// Calculation with field methode
			if (calculationSettings.Calculation == CalculationType.Field)
			{

				var E1 = Emodule(
					peakPress,
					peakDeflectionSensorOne,
					dropSettings.RadialOffsetD1,
					calculationSettings.FieldStressDistribution,
					calculationSettings.FieldPoissonsRatio,
					dropSettings.LoadPlateRadius
					);
				var E2 = CalibrationCalculation.Emodule(
					peakPress,
					peakDeflectionSensorTwo,
					dropSettings.RadialOffsetD2,
					calculationSettings.FieldStressDistribution,
					calculationSettings.FieldPoissonsRatio,
					dropSettings.LoadPlateRadius
					);

				var E3 = CalibrationCalculation.Emodule(
					peakPress,
					peakDeflectionSensorThree,
					dropSettings.RadialOffsetD3,
					calculationSettings.FieldStressDistribution,
					calculationSettings.FieldPoissonsRatio,
					dropSettings.LoadPlateRadius
					);

				// A negative peak deflection makes the modulus negative, and Abs keeps only its
				// size; a double.MaxValue result from a guard passes through unchanged.
				result.E1 = Math.Abs(E1);
				result.E2 = Math.Abs(E2);
				result.E3 = Math.Abs(E3);

			}

			// The lab method uses only the first sensor and sets E2 and E3 to 0. If Calculation is
			// neither Field nor Lab, E1 to E3 keep the values a new RalvitraDrop starts with.
			if (calculationSettings.Calculation == CalculationType.Lab)
			{
				var E1 = CalibrationCalculation.EmoduleLab(peakPress, peakDeflectionSensorOne, calculationSettings.LabPoissonsRatio, calculationSettings.LabMoldHight);
				result.E1 = Math.Abs(E1);
				result.E2 = 0;
				result.E3 = 0;
			}

			// The threshold is PulseBase percent of the peak pressure, and each sample counts
			// 0.25. Example: a peak of 500 and a PulseBase of 10 give a threshold of 50.
			var loadPulseDuration = CalibrationCalculation.PulseTime(Press, peakPress * dropSettings.PulseBase / 100, 0.25, Press.Length);

			result.PeakD1 = Math.Abs(peakDeflectionSensorOne);
			result.PeakD2 = Math.Abs(peakDeflectionSensorTwo);
			result.PeakD3 = Math.Abs(peakDeflectionSensorThree);

			result.LoadPulseDuration = loadPulseDuration;
			result.NoOfSamples = Press.Length;
			// The "HH" format gives a 24-hour clock.
			result.TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			result.TimeStampUtc = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			result.PeakF = peakF;
			result.PeakP = peakPress;
			result.ClientCode = "no code";
			result.IndexStart = 0;
			result.IndexEnd = dropSettings.NoOfGeophones;
			result.Guid = Guid.NewGuid().ToString();
			result.LoadCellSn = calibration.LoadCellSerialNumber;
			result.Geo1Sn = calibration.GeophoneOneSerialNumber;
			result.Geo2Sn = calibration.GeophoneTwoSerialNumber;
			result.Geo3Sn = calibration.GeophoneThreeSerialNumber;

			// Each row takes the time i × 0.25, whatever the signals' SampleInterval is. The
			// deflection signals are read at the same index, so each must hold at least
			// Press.Length samples.
			for (int i = 0; i < Press.Length; i++)
			{
				result.Measurments.Add(
					new RalvitraDropMeasurement()
					{
						Time = i * 0.25,
						Pressure = Press[i],

						Deflection = xSensorOneTemp.Samples[i],
						Deflection2 = xSensorTwoTemp.Samples[i],
						Deflection3 = xDSensorThreeTemp.Samples[i],
					});
			}


			return result;
		}

		/// <summary>
		/// A moldHeight of zero or less returns double.MaxValue. Otherwise E = (1 − 2ν²/(1 − ν)) ·
		/// h · p / d; for example, ν = 0.35 gives a factor of 1 − 2 × 0.1225 / 0.65 ≈ 0.623. A
		/// peakD of 0 is not checked here, so the result becomes infinite or NaN.
		/// </summary>
		private static double EmoduleLab(double peakPress, double peakD, double poissonsRatio, double moldHeight)
		{
			double Emodule;
			if (moldHeight <= 0)
			{
				Emodule = double.MaxValue;
			}
			else
			{
				Emodule =
					(1.0 - (2.0 * (Math.Pow(poissonsRatio, 2.0) / (1.0 - poissonsRatio)))) *
					((moldHeight * peakPress) / peakD);

			}

			return Emodule;
		}

		/// <summary>
		/// A peakD within 1e-6 of zero returns double.MaxValue. A distance within 1e-4 of zero uses
		/// the centre form (1 − ν²) · f · p · a / d, where f is the stress distribution. Any other
		/// distance uses (1 − ν²) · p · a² / (r · 10 · d). Example: ν 0.35, p 100, a 150, r 30 and
		/// d −0.5 give 0.8775 × 100 × 22500 / (30 × 10 × −0.5) ≈ −13163.
		/// </summary>
		private static double Emodule(double peakPress, double peakD, double distance, double stressDistribution, double poissonsRatio, double loadPlateRadius)
		{

			double Emodule;


			if (Math.Abs(peakD) < 0.000001)
			{
				Emodule = double.MaxValue;
			}
			else if (Math.Abs(distance) < 0.0001)
			{
				Emodule =
					(1.0 - Math.Pow(poissonsRatio, 2.0)) * stressDistribution *
				peakPress * loadPlateRadius / peakD;
			}
			else
			{
				Emodule =
					(1.0 - Math.Pow(poissonsRatio, 2.0)) * peakPress * Math.Pow(loadPlateRadius, 2.0) / (distance * 10 * peakD);
				// Distance in cm => * 10 for mm
			}

			return Emodule;
		}

		/// <summary>
		/// The scan moves forward to the first sample at or above the threshold, stopping at count
		/// − 1. It then jumps 5 samples ahead if that stays below count, and scans on to the first
		/// sample at or below the threshold. The skipped samples count toward the result. Example:
		/// a rise at index 20 and a fall at 140 with dT 0.25 give 120 × 0.25 = 30. A curve that
		/// never reaches the threshold gives 0.
		/// </summary>
		private static double PulseTime(double[] curve, double threshhold, double dT, int count)
		{

			var index = 0;

			while (curve[index] < threshhold && index < count - 1)
			{
				index++;
			}
			var start = index;

			index = (index + 5) < count ? index + 5 : index;

			while (curve[index] > threshhold && index < count - 1)
			{
				index++;
			}

			return (index - start) * dT;
		}

		/// <summary>
		/// Bytes 6 and 7 choose the format, and the payload runs from byte 8 up to, but not
		/// including, the last 13 bytes. Any exception, such as a response too short for these
		/// offsets or an Int16 overflow in Convert.ToInt16 while decoding, is reported to Crashes
		/// and returns null.
		/// </summary>
		public static RawMeasurment ExtractMeasurment(byte[] response, double sampleTime = 0.25)
		{
			try
			{
				var b1 = response[6];
				var b2 = response[7];

				if (!((b1 == 0x30) && (b2 == 0x11)))
				{
					var list = new List<byte>();

					// Example: a 100-byte response yields bytes 8 to 86, which is 79 payload
					// bytes.
					for (int i = 8; i < response.Length - 13; i++)
					{
						list.Add(response[i]);
					}

					var tempResultLoad = new List<double>();
					var tempResultD = new List<double>();
					var tempResultD1 = new List<double>();
					var tempResultD2 = new List<double>();

					// 16 bits --> one sample
					for (int i = 0; i < list.Count - 8; i += 8)
					{
						short val;

						// Each frame is 8 bytes: the load cell, then geophones one to three, each
						// stored high byte first. The bytes are reversed so that ToInt16 reads
						// them that way on a little-endian host. The loop stops before the last 8
						// bytes; with 808 payload bytes it reads 100 frames, at offsets 0 to 792.
						val = BitConverter.ToInt16(new byte[] { list[i + 1], list[i] }, 0);

						tempResultLoad.Add(val);

						val = BitConverter.ToInt16(new byte[] { list[i + 3], list[i + 2] }, 0);

						tempResultD.Add(val);

						val = BitConverter.ToInt16(new byte[] { list[i + 5], list[i + 4] }, 0);

						tempResultD1.Add(val);

						val = BitConverter.ToInt16(new byte[] { list[i + 7], list[i + 6] }, 0);

						tempResultD2.Add(val);

					}

					// Of the last eight bytes, the first two are the shunted reference and the
					// next two the unshunted one, both high byte first; the other four are not
					// read.
					var shuntedRefValueByte = list.Skip(list.Count - 8).ToArray();
					var shuntedRefValue = BitConverter.ToInt16(new byte[] { shuntedRefValueByte[1], shuntedRefValueByte[0] }, 0);
					var unshuntedRefValue = BitConverter.ToInt16(new byte[] { shuntedRefValueByte[3], shuntedRefValueByte[2] }, 0);

					return new RawMeasurment()
					{
						DevicePayload = response,
						ShuntedRefValue = shuntedRefValue,
						UnshuntedRefValue = unshuntedRefValue,
						LoadCellSignal = new Signal(tempResultLoad.ToArray(), sampleTime),
						GeophoneOneSignal = new Signal(tempResultD.ToArray(), sampleTime),
						GeophoneTwoSignal = new Signal(tempResultD1.ToArray(), sampleTime),
						GeophoneThreeSignal = new Signal(tempResultD2.ToArray(), sampleTime)

					};
				}
				else
				{
					var list = new List<byte>();

					for (int i = 8; i < response.Length - 13; i++)
					{
						list.Add(response[i]);
					}

					// The compressed payload starts with five big-endian 16-bit values: the two
					// references, then a starting value for each geophone. The bit stream begins
					// at payload byte 10.
					var shuntedRefValue = BitConverter.ToInt16(new byte[] { list[1], list[0] }, 0);
					var unshuntedRefValue = BitConverter.ToInt16(new byte[] { list[3], list[2] }, 0);

					var lastGeoOneVal = BitConverter.ToInt16(new byte[] { list[5], list[4] }, 0);
					var lastGeoTwoVal = BitConverter.ToInt16(new byte[] { list[7], list[6] }, 0);
					var lastGeoThreeVal = BitConverter.ToInt16(new byte[] { list[9], list[8] }, 0);

					// BitArray orders the bits of each byte least significant first, and Decode
					// walks them in that order through cursor c.
					var hi = new BitArray(list.Skip(10).ToArray());
					var emptyHi = new bool[hi.Length];
					for (int i = 0; i < emptyHi.Length; i++)
					{
						emptyHi[i] = hi[i];
					}
					var c = 0;

					var mctLcData = new List<double>();
					var mctGeor1L = new List<double>();
					var mctGeor2L = new List<double>();
					var mctGeo3L = new List<double>();

					// Every channel is delta coded: load-cell values build up from the unshunted
					// reference and each geophone from its starting value, so each decoded step is
					// added to the previous output.
					var lcdelta = unshuntedRefValue;

					var y1delta = lastGeoOneVal;
					var y2delta = lastGeoTwoVal;
					var y3delta = lastGeoThreeVal;

					// Each Decode call moves c forward by the bits it uses, and one pass of the
					// loop reads one sample for all four channels.
					while (c < emptyHi.Length)
					{
						// lc
						var dVal = Convert.ToInt16(BleServiceUtils.LoadCellMajorTree.Decode(hi, ref c));


						// A load-cell major code of −100 marks a wide sample. Every channel then
						// reads two major/minor pairs, a high part and a low part, combined as low
						// + 99 × high; the high part is negated when the low part is negative.
						// Example: high 3 and low −20 give −20 + 99 × −3 = −317, while high 2 and
						// low 15 give 213.
						if (dVal == (short)-100)
						{
							// lc
							var bVal = Convert.ToInt16(BleServiceUtils.LoadCellMajorTree.Decode(hi, ref c));
							// lc
							var dsVal = Convert.ToInt16(BleServiceUtils.LoadCellMinorTree.Decode(hi, ref c));

							var lcsum = Convert.ToInt16(bVal + dsVal);
							// lc
							dVal = Convert.ToInt16(BleServiceUtils.LoadCellMajorTree.Decode(hi, ref c));
							// lc
							var sVal = Convert.ToInt16(BleServiceUtils.LoadCellMinorTree.Decode(hi, ref c));
							var lcsum1 = Convert.ToInt16(dVal + sVal);


							if (lcsum1 < 0)
							{
								lcsum = Convert.ToInt16(lcsum * -1);
							}

							var val = Convert.ToInt16(lcsum1 + 99 * lcsum);




							var value = Convert.ToInt16(lcdelta + val);
							mctLcData.Add(value);

							lcdelta = value;
							// y
							var y1bval = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							var y1dsVal = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));
							// y

							var y1sum = Convert.ToInt16(y1bval + y1dsVal);
							// y
							var y1dVal = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));

							// y
							var y1sVal = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));
							var y1sum1 = Convert.ToInt16(y1dVal + y1sVal);



							if (y1sum1 < 0)
							{
								y1sum = Convert.ToInt16(y1sum * -1);
							}

							// The geophone channels use the same two-pair scheme, read through the
							// geophone trees.
							var y1val = Convert.ToInt16(y1sum1 + 99 * y1sum);

							var y1value = Convert.ToInt16(y1delta + y1val);
							mctGeor1L.Add(y1value);
							y1delta = y1value;

							// d

							var y2bval = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							// d
							var y2dsVal = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));
							// d
							var y2sum = Convert.ToInt16(y2bval + y2dsVal);
							// d
							var y2dVal = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							// d
							var y2sVal = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));
							var y2sum1 = Convert.ToInt16(y2dVal + y2sVal);


							if (y2sum1 < 0)
							{
								y2sum = Convert.ToInt16(y2sum * -1);
							}

							var y2val = Convert.ToInt16(y2sum1 + 99 * y2sum);


							var y2value = Convert.ToInt16(y2delta + y2val);
							mctGeor2L.Add(y2value);
							y2delta = y2value;


							var y3bval = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							// dl
							var y3dsVal = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));
							// dl
							var y3sum = Convert.ToInt16(y3bval + y3dsVal);
							// dl
							var y3dVal = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							// dl
							var y3sVal = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));
							var y3sum1 = Convert.ToInt16(y3dVal + y3sVal);


							if (y3sum1 < 0)
							{
								y3sum = Convert.ToInt16(y3sum * -1);
							}

							var y3val = Convert.ToInt16(y3sum1 + 99 * y3sum);

							var y3value = Convert.ToInt16(y3delta + y3val);
							mctGeo3L.Add(y3value);
							y3delta = y3value;


						}
						else
						{
							// lc
							var wVal = Convert.ToInt16(BleServiceUtils.LoadCellMinorTree.Decode(hi, ref c));
							// A normal sample has one major code plus one minor code per channel;
							// the load-cell major was already read into dVal before the −100
							// check. Example: a previous load value of 1000 with major 8 and minor
							// −3 gives 1005.
							var mVal = Convert.ToInt16(dVal + wVal);
							var mollVal = Convert.ToInt16(lcdelta + mVal);
							mctLcData.Add(mollVal);
							lcdelta = mollVal;

							// Geophone steps use the geophone trees and add to y1delta, y2delta
							// and y3delta in the same way.
							var gm1 = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							var g1 = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));

							var s1r = Convert.ToInt16(gm1 + g1);
							var val1 = Convert.ToInt16(y1delta + s1r);

							mctGeor1L.Add(val1);
							y1delta = val1;

							var gm2 = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							var g2 = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));

							var s2r = Convert.ToInt16(gm2 + g2);
							var val2 = Convert.ToInt16(y2delta + s2r);

							mctGeor2L.Add(val2);
							y2delta = val2;


							var gm3 = Convert.ToInt16(BleServiceUtils.GeophoneMajorTree.Decode(hi, ref c));
							var g3 = Convert.ToInt16(BleServiceUtils.GeophoneMinorTree.Decode(hi, ref c));

							var s3r = Convert.ToInt16(gm3 + g3);
							var val3 = Convert.ToInt16(y3delta + s3r);

							mctGeo3L.Add(val3);
							y3delta = val3;

						}
					}


					// Both branches add exactly one value to each list per pass, so all four
					// signals come out the same length.
					return new RawMeasurment()
					{
						DevicePayload = response,
						ShuntedRefValue = shuntedRefValue,
						UnshuntedRefValue = unshuntedRefValue,
						LoadCellSignal = new Signal(mctLcData.ToArray(), sampleTime),
						GeophoneOneSignal = new Signal(mctGeor1L.ToArray(), sampleTime),
						GeophoneTwoSignal = new Signal(mctGeor2L.ToArray(), sampleTime),
						GeophoneThreeSignal = new Signal(mctGeo3L.ToArray(), sampleTime)


					};
				}

			}
			catch (Exception ex)
			{
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
			}
			return null;
		}

		/// <summary>
		/// Packs bits[position] to bits[position + 7] into one byte, with the first bit least
		/// significant as BitArray.CopyTo orders it, then advances position by 8. Example: true
		/// followed by seven false gives 1, and seven false then true gives 128. At least 8 bits
		/// must remain from position.
		/// </summary>
		public static byte GetByte(ref int position, bool[] bits)
		{
			var bitArray = new BitArray(new bool[] { bits[position], bits[position + 1], bits[position + 2], bits[position + 3], bits[position + 4], bits[position + 5], bits[position + 6], bits[position + 7] });
			position += 8;
			var val = new byte[1];
			bitArray.CopyTo(val, 0);
			return val[0];
		}




	}
}
