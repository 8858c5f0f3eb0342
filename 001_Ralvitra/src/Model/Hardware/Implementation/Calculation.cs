/*
 * Turns one drop's raw sample stream into a Drop result; EvaluateDrop fills a Drop such as one
 * built by CreateDrop. EvaluateDrop decodes 8-byte samples, each one unsigned force word and three
 * signed geophone words, high byte first. It scales them with calibration values, runs each
 * geophone channel through a second-order recursive filter, sums the result into a running
 * integral, and tracks peak force and the most negative integral. It throws on raw overload,
 * otherwise derives peak pressure, force, moduli through Emodule and pulse length through
 * PulseTime. All settings and calibration come from the shared DataModel.
 */
using Ralvitra.Model.Hardware.Contracts;
using Ralvitra.Model.Hardware.Globals;
using System;

namespace Ralvitra.Model.Hardware.Implementation
{
    public class Calculation
    {
        /// <summary>
        /// Shared by every instance and only ever incremented, so drop labels keep counting up
        /// across all Calculation objects.
        /// </summary>
        private static int dropNo = 0;
        /// <summary>
        /// Raw force words above this count as overload; force is unsigned, so it has no lower
        /// limit.
        /// </summary>
        private const ushort MaxRawF = 32650;
        /// <summary>
        /// Signed geophone words outside MinRawV..MaxRawV count as overload.
        /// </summary>
        private const short MaxRawV = 32650;
        private const short MinRawV = -32650;

        public Calculation(IRalvitraDataModel dataModel)
        {
            DataModel = dataModel;
        }

        public IRalvitraDataModel DataModel { get; private set; }

        /// <summary>
        /// Preconditions: indexEnd is at most 480, since the loop writes d1[indexEnd + 1] and
        /// forceCurve[indexEnd]; rawBuffer holds at least 5 + 8 × (indexEnd − indexStart) bytes;
        /// drop.P and drop.D1..D3 hold at least indexEnd − indexStart values. On overload it throws
        /// before any drop field is set.
        /// </summary>
        public void EvaluateDrop(int indexStart, int indexEnd, byte[] rawBuffer, Globals.Drop drop)
        {
            bool OverloadF;
            bool OverloadD1;
            bool OverloadD2;
            bool OverloadD3;

            ushort rawF;
            short rawD1;
            short rawD2;
            short rawD3;
            double peakForce;
            double peakd1;
            double peakd2;
            double peakd3;
            double geoOffsetD1 = 0;
            double geoOffsetD2 = 0;
            double geoOffsetD3 = 0;
            double geoSlopeD1 = 0;
            double geoSlopeD2 = 0;
            double geoSlopeD3 = 0;
            double forceSlope;
            // New arrays start at zero, so the two history slots the filter reads before the first
            // sample act as a resting initial state.
            double[] forceCurve = new double[481];
            double[] d1_Raw = new double[482];
            double[] d1 = new double[482];
            double[] d1_Ip1 = new double[481];
            double[] d2_Raw = new double[482];
            double[] d2 = new double[482];
            double[] d2_Ip1 = new double[481];
            double[] d3_Raw = new double[482];
            double[] d3 = new double[482];
            double[] d3_Ip1 = new double[481];

            double frequency;

            peakForce = 0;
            peakd1 = 0;
            peakd2 = 0;
            peakd3 = 0;

            OverloadF = false;
            OverloadD1 = false;
            OverloadD2 = false;
            OverloadD3 = false;

            // Column k of the calibration tables belongs to geophone k + 1.
            geoOffsetD1 = DataModel.Calibration.GeoOffset[0];
            geoOffsetD2 = DataModel.Calibration.GeoOffset[1];
            geoOffsetD3 = DataModel.Calibration.GeoOffset[2];
            geoSlopeD1 = DataModel.Calibration.GeoSlope[0];
            geoSlopeD2 = DataModel.Calibration.GeoSlope[1];
            geoSlopeD3 = DataModel.Calibration.GeoSlope[2];
            try
            {
                // Divides the force slope by the plate area π·(r/1000)², so forceCurve holds force
                // per area; PeakF later multiplies the same area back in.
                forceSlope = DataModel.Calibration.ForceSlope / ((Math.Pow((DataModel.UserSettings.loadPlateRadius / 1000), 2) * Math.PI));

                frequency = DataModel.FactoryParameters.SampleFrequency;
                // i indexes the arrays from indexStart + 2 so that i − 2 stays in range; j walks
                // the buffer 8 bytes per sample from byte 5, whatever indexStart is.
                for (int i = indexStart + 2, j = 5; i < indexEnd + 2; i++, j += 8)
                {
                    // The int sum is cast to short for the geophones, so words 0x8000..0xFFFF
                    // become negative, e.g. bytes 0xFF, 0xFE give 65534, which becomes −2.
                    rawF = (ushort)((rawBuffer[j] * 256) + rawBuffer[j + 1]);
                    rawD1 = (short)((rawBuffer[j + 2] * 256) + rawBuffer[j + 3]);
                    rawD2 = (short)((rawBuffer[j + 4] * 256) + rawBuffer[j + 5]);
                    rawD3 = (short)((rawBuffer[j + 6] * 256) + rawBuffer[j + 7]);

                    // Overload is only noted here; the loop still runs to the end and the flags
                    // are checked afterwards.
                    if (rawF > MaxRawF)
                    {
                        OverloadF = true;
                    }
                    if ((rawD1 > MaxRawV) || (rawD1 < MinRawV))
                    {
                        OverloadD1 = true;
                    }
                    if ((rawD2 > MaxRawV) || (rawD2 < MinRawV))
                    {
                        OverloadD2 = true;
                    }
                    if ((rawD3 > MaxRawV) || (rawD3 < MinRawV))
                    {
                        OverloadD3 = true;
                    }

                    // Offset-and-slope scaling, e.g. raw 1100 with offset 100 and slope 0.5 gives
                    // 500.
                    d1_Raw[i] = (rawD1 - geoOffsetD1) * geoSlopeD1;
                    d2_Raw[i] = (rawD2 - geoOffsetD2) * geoSlopeD2;
                    d3_Raw[i] = (rawD3 - geoOffsetD3) * geoSlopeD3;

                    // Second-order recursive filter: y[i] = (b0·x[i] + b1·x[i−1] + b2·x[i−2] −
                    // a1·y[i−1] − a2·y[i−2]) / a0, with b taken from GeoForwardCoef and a from
                    // GeoReverseCoef; an a0 of zero makes 1/a0 infinite.
                    d1[i] = ((1 / DataModel.Calibration.GeoReverseCoef[0, 0]) * (DataModel.Calibration.GeoForwardCoef[0, 0] * d1_Raw[i] + DataModel.Calibration.GeoForwardCoef[1, 0] * d1_Raw[i - 1] + DataModel.Calibration.GeoForwardCoef[2, 0] * d1_Raw[i - 2] - (DataModel.Calibration.GeoReverseCoef[1, 0] * d1[i - 1] + DataModel.Calibration.GeoReverseCoef[2, 0] * d1[i - 2])));
                    d2[i] = ((1 / DataModel.Calibration.GeoReverseCoef[0, 1]) * (DataModel.Calibration.GeoForwardCoef[0, 1] * d2_Raw[i] + DataModel.Calibration.GeoForwardCoef[1, 1] * d2_Raw[i - 1] + DataModel.Calibration.GeoForwardCoef[2, 1] * d2_Raw[i - 2] - (DataModel.Calibration.GeoReverseCoef[1, 1] * d2[i - 1] + DataModel.Calibration.GeoReverseCoef[2, 1] * d2[i - 2])));
                    d3[i] = ((1 / DataModel.Calibration.GeoReverseCoef[0, 2]) * (DataModel.Calibration.GeoForwardCoef[0, 2] * d3_Raw[i] + DataModel.Calibration.GeoForwardCoef[1, 2] * d3_Raw[i - 1] + DataModel.Calibration.GeoForwardCoef[2, 2] * d3_Raw[i - 2] - (DataModel.Calibration.GeoReverseCoef[1, 2] * d3[i - 1] + DataModel.Calibration.GeoReverseCoef[2, 2] * d3[i - 2])));

                    // Running integral: each filtered sample divided by the sample frequency is
                    // added to the previous total, stored one slot below i. The conditional keeps
                    // the smaller value, so peakd tracks the most negative total and stays at or
                    // below zero; e.g. totals −0.2, −0.5, −0.3 leave −0.5.
                    peakd1 = (peakd1 < (d1_Ip1[i - 1] = d1_Ip1[i - 2] + d1[i] / frequency) ? peakd1 : d1_Ip1[i - 1]);
                    peakd2 = (peakd2 < (d2_Ip1[i - 1] = d2_Ip1[i - 2] + d2[i] / frequency) ? peakd2 : d2_Ip1[i - 1]);
                    peakd3 = (peakd3 < (d3_Ip1[i - 1] = d3_Ip1[i - 2] + d3[i] / frequency) ? peakd3 : d3_Ip1[i - 1]);
                    // Force per area for this sample, stored one slot below i; here the larger
                    // value is kept, starting from 0.
                    peakForce = (peakForce > (forceCurve[i - 1] = (rawF - DataModel.Calibration.ForceOffset) * forceSlope) ? peakForce : forceCurve[i - 1]);

                }

                // Force and the first geophone are checked on every drop; the second and third
                // only when the settings count that many geophones, so overload on an unused
                // channel is ignored.
                if (OverloadF == true)
                    throw new System.ApplicationException("OverloadF");
                if (OverloadD1 == true)
                    throw new System.ApplicationException("OverloadD1");
                if (DataModel.UserSettings.noOfGeophones > 1)
                {
                    if (OverloadD2 == true)
                        throw new System.ApplicationException("OverloadD2");
                }
                if (DataModel.UserSettings.noOfGeophones > 2)
                {
                    if (OverloadD3 == true)
                        throw new System.ApplicationException("OverloadD3");
                }

                // Negation turns the most negative integral into a positive peak, e.g. −0.5
                // becomes 0.5.
                drop.PeakD1 = -1 * peakd1;
                drop.PeakD2 = -1 * peakd2;
                drop.PeakD3 = -1 * peakd3;
                drop.PeakP = peakForce;
                drop.PeakF = peakForce * (Math.Pow((DataModel.UserSettings.loadPlateRadius / 1000), 2) * Math.PI);
                // A channel whose integral never went below zero has peak 0, and Emodule returns
                // double.MaxValue for it.
                drop.E1 = Emodule(peakForce, (-1 * peakd1), DataModel.UserSettings.radialOffsetD1);
                drop.E2 = Emodule(peakForce, (-1 * peakd2), DataModel.UserSettings.radialOffsetD2);
                drop.E3 = Emodule(peakForce, (-1 * peakd3), DataModel.UserSettings.radialOffsetD3);
                // Threshold is pulseBase percent of peak pressure, e.g. 2 % of 100 is 2; the time
                // step is 1000 / frequency, e.g. 0.2 at 5000.
                drop.Pulse = PulseTime(forceCurve, (peakForce * DataModel.UserSettings.pulseBase / (double)100), (1000 / (double)frequency), (indexEnd - indexStart));

                // Copies indexEnd − indexStart values starting at index 1, the first slot the loop
                // writes when indexStart is 0.
                Array.Copy(forceCurve, 1, drop.P, 0, (indexEnd - indexStart));
                Array.Copy(d1_Ip1, 1, drop.D1, 0, (indexEnd - indexStart));
                Array.Copy(d2_Ip1, 1, drop.D2, 0, (indexEnd - indexStart));
                Array.Copy(d3_Ip1, 1, drop.D3, 0, (indexEnd - indexStart));


                return;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns double.MaxValue when the deflection is zero or negative. At distance 0 it uses
        /// (1 − ν²)·stressDistribution·pressure·r / d, otherwise (1 − ν²)·pressure·r² /
        /// (10·distance·d). Example: ν 0.35 gives 0.8775; with pressure 100, r 150, distance 30 and
        /// d 0.5 the second form gives 0.8775·100·22500 / (300·0.5) = 13162.5.
        /// </summary>
        private double Emodule(double peakPress, double peakD, double distance)
        {
            double result;
            if (peakD <= 0)
            {
                result = double.MaxValue;
            }
            else
            {
                if (distance == 0)
                    result = ((1 - (Math.Pow(DataModel.UserSettings.poissonsRatio, 2)))) * DataModel.UserSettings.stressDistribution * peakPress * DataModel.UserSettings.loadPlateRadius / peakD;
                else
                    result = ((1 - (Math.Pow(DataModel.UserSettings.poissonsRatio, 2)))) * peakPress * (Math.Pow(DataModel.UserSettings.loadPlateRadius, 2)) / ((distance * 10) * peakD);
            }
            return result;
        }

        /// <summary>
        /// Counts the samples from the first one at or above Threshold to the first one at or below
        /// it after that, then multiplies by the time step dT.
        /// </summary>
        private double PulseTime(double[] Curve, double Threshold, double dT, int Count)
        {
            int x;
            var i = 0;
            while (((Curve[i] < Threshold) && (i < Count)))
                i += 1;
            x = i;
            // The search for the fall resumes five samples after the rise, unless that would pass
            // Count, so a dip within those five samples does not end the pulse.
            i = ((i + 5) < Count ? i + 5 : i);
            while (((Curve[i] > Threshold) && (i < Count)))
                i += 1;
            // Example: rise at 10, search resumes at 15, fall at 60, dT 0.2 gives 50 × 0.2 = 10.
            // If no rise is found, i and x both reach Count and the result is 0.
            return ((i - x) * dT);
        }
        /// <summary>
        /// Each call takes the next dropNo for its label and records the user settings in force at
        /// that moment on the drop.
        /// </summary>
        public Globals.Drop CreateDrop()
        {
            var drop = new Globals.Drop
            {
                Location = $"Drop#{dropNo++} - {DateTimeOffset.Now.ToString()}",
                SampleTime = DataModel.UserSettings.sampleTime,
            };

            // Sample time times samples per millisecond, e.g. 60 × (5000 / 1000) = 300 samples.
            drop.NoOfSamples = (drop.SampleTime * (DataModel.FactoryParameters.SampleFrequency / 1000));
            drop.PulseBase = DataModel.UserSettings.pulseBase;
            drop.NoOfGeophones = DataModel.UserSettings.noOfGeophones;
            drop.RadialOffsetD1 = DataModel.UserSettings.radialOffsetD1;
            drop.RadialOffsetD2 = DataModel.UserSettings.radialOffsetD2;
            drop.RadialOffsetD3 = DataModel.UserSettings.radialOffsetD3;
            drop.LoadPlateRadius = DataModel.UserSettings.loadPlateRadius;
            drop.PoissonsRatio = DataModel.UserSettings.poissonsRatio;
            drop.StressDistribution = DataModel.UserSettings.stressDistribution;

            return drop;
        }
    }
}
