/*
 * Converts force, pressure, deflection and distance values between the stored metric units and the
 * unit system the user chose, and supplies the matching unit labels. The Convert methods turn a
 * stored value into a number or invariant-culture text for display. The ConvertBack methods parse
 * text entered in the display unit back into the stored unit, so Convert followed by ConvertBack
 * round-trips a value. Invariant culture means a point is always the decimal separator, whatever
 * the device language. A unit system other than Metric or Imperial is passed through unchanged by
 * the converters and gets a fixed fallback from the parsers.
 */
using Ralvitra.Model.App;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;


namespace Ralvitra.ViewModels.Common
{
    public class UnitsUtils
    {      
        /// <summary>
        /// Stored force is in kN, and imperial multiplies by the number of lbf per kN. For example,
        /// 50 kN gives about 11240.45 lbf.
        /// </summary>
        public static double ForceValueConvert(double val, UnitSystem untis)
        {
            if(untis == UnitSystem.Metric)
            {
                return val;
            }
            else if (untis == UnitSystem.Imperial)
            {
                return val * 224.8089431d;
            }
            return val;
        }
        /// <summary>
        /// Same conversion as ForceValueConvert, returned as invariant text. A format such as "F1"
        /// turns 50 kN in imperial into "11240.4"; without a format, the full double is printed.
        /// </summary>
        public static string ForceConvert(double val, UnitSystem untis, string format = null)
        {
            if (untis == UnitSystem.Metric)
            {
                if(format != null)
                {
                    return val.ToString(format, CultureInfo.InvariantCulture);
                }
                return val.ToString(CultureInfo.InvariantCulture);
            }
            else if (untis == UnitSystem.Imperial)
            {
                var tVal = val * 224.8089431d;
                if (format != null)
                {
                    return tVal.ToString(format, CultureInfo.InvariantCulture);
                }
                return tVal.ToString(CultureInfo.InvariantCulture);
            }
            return val.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Parses invariant text and divides by the same factor, so "11240.45" lbf gives about 50
        /// kN. Text that does not parse is reported and returns 0.9, as does a unit system that is
        /// neither Metric nor Imperial.
        /// </summary>
        public static double ForceConvertBack(string val, UnitSystem untis)
        {
            double retVal = 0.9d;
            try
            {
                double tVal = double.Parse(val, CultureInfo.InvariantCulture);
                if (untis == UnitSystem.Metric)
                {
                    retVal = tVal;
                }
                if (untis == UnitSystem.Imperial)
                {
                    retVal = tVal / 224.8089431d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return retVal; 
        }
        /// <summary>
        /// Stored value is in MPa, and imperial multiplies by the number of ksi per MPa. For
        /// example, 200 MPa gives about 29.01 ksi.
        /// </summary>
        public static string PressureMpaConvert(double val, UnitSystem untis, string format = null)
        {
            if (untis == UnitSystem.Metric)
            {
                if (format != null)
                {
                    return val.ToString(format, CultureInfo.InvariantCulture);
                }
                return val.ToString(CultureInfo.InvariantCulture);
            }
            else if (untis == UnitSystem.Imperial)
            {
                var tVal = val * 0.145038d;
                if (format != null)
                {
                    return tVal.ToString(format, CultureInfo.InvariantCulture);
                }
                return tVal.ToString(CultureInfo.InvariantCulture);
            }
            return val.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Uses the same factor as PressureMpaConvert, because kPa to psi has the same ratio as MPa
        /// to ksi. For example, 100 kPa gives about 14.5 psi.
        /// </summary>
        public static string PressureConvert(double val, UnitSystem untis, string format = null)
        {
            if (untis == UnitSystem.Metric)
            {
                if (format != null)
                {
                    return val.ToString(format, CultureInfo.InvariantCulture);
                }
                return val.ToString(CultureInfo.InvariantCulture);
            }
            else if (untis == UnitSystem.Imperial)
            {
                var tVal = val * 0.145038d;
                if (format != null)
                {
                    return tVal.ToString(format, CultureInfo.InvariantCulture);
                }
                return tVal.ToString(CultureInfo.InvariantCulture);
            }
            return val.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Numeric counterpart of the pressure converters. Its one factor serves both the kPa/psi
        /// pair and the MPa/ksi pair.
        /// </summary>
        public static double PressureValueConvert(double val, UnitSystem untis)
        {
            if (untis == UnitSystem.Metric)
            {
                return val;
            }
            else if (untis == UnitSystem.Imperial)
            {
                return val * 0.145038d;
            }
            return val;
        }
        /// <summary>
        /// Inverse of PressureMpaConvert: ksi text divided by the factor gives MPa, so "29" gives
        /// about 199.95. Unparseable text, or a unit system other than Metric and Imperial, returns
        /// 50.
        /// </summary>
        public static double PressureMpaConvertBack(string val, UnitSystem untis)
        {
            double retVal = 50d;
            try
            {
                double tVal = double.Parse(val, CultureInfo.InvariantCulture);
                if (untis == UnitSystem.Metric)
                {
                    retVal = tVal;
                }
                if (untis == UnitSystem.Imperial)
                {
                    retVal = tVal / 0.145038d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Inverse of PressureConvert, with the same fallback of 50. For example, "14.5" psi gives
        /// about 99.97 kPa.
        /// </summary>
        public static double PressureConvertBack(string val, UnitSystem untis)
        {
            double retVal = 50d;
            try
            {
                double tVal = double.Parse(val, CultureInfo.InvariantCulture);
                if (untis == UnitSystem.Metric)
                {
                    retVal = tVal;
                }
                if (untis == UnitSystem.Imperial)
                {
                    retVal = tVal / 0.145038d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Stored deflection is in μm, and a mil is 25.4 μm, so 254 μm shows as 10 mils.
        /// </summary>
        public static double DeflectionValueConvert(double val, UnitSystem untis)
        {
            if (untis == UnitSystem.Metric)
            {
                return val;
            }
            else if (untis == UnitSystem.Imperial)
            {
                return val / 25.4d;
            }
            return val;
        }
        public static string DeflectionConvert(double val, UnitSystem untis, string format = null)
        {
            if (untis == UnitSystem.Metric)
            {
                if (format != null)
                {
                    return val.ToString(format, CultureInfo.InvariantCulture);
                }
                return val.ToString(CultureInfo.InvariantCulture);
            }
            else if (untis == UnitSystem.Imperial)
            {
                var tVal = val / 25.4d;
                if (format != null)
                {
                    return tVal.ToString(format, CultureInfo.InvariantCulture);
                }
                return tVal.ToString(CultureInfo.InvariantCulture);
            }
            return val.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Multiplies mils back by 25.4, so "10" gives 254 μm. Parse failures and unknown unit
        /// systems return 50.
        /// </summary>
        public static double DeflectionConvertBack(string val, UnitSystem untis)
        {
            double retVal = 50d;
            try
            {
                double tVal = double.Parse(val, CultureInfo.InvariantCulture);
                if (untis == UnitSystem.Metric)
                {
                    retVal = tVal;
                }
                if (untis == UnitSystem.Imperial)
                {
                    retVal = tVal * 25.4d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return retVal;
        }

        /// <summary>
        /// The label methods test only for Metric, so any other unit system gets the imperial
        /// label. The converters, by contrast, leave such values in metric.
        /// </summary>
        public static string DeflectionLabel(UnitSystem units)
        {
            if (units == UnitSystem.Metric)
            {
                return "μm";
            }
            else
            {
                return "mils";
            }
        }
        public static string PressureMpaLabel(UnitSystem units)
        {
            if (units == UnitSystem.Metric)
            {
                return "MPa";
            }
            else
            {
                return "ksi";
            }
        }
        public static string PressureLabel(UnitSystem units)
        {
            if (units == UnitSystem.Metric)
            {
                return "kPa";
            }
            else
            {
                return "psi";
            }
        }
        public static string ForceLabel(UnitSystem units)
        {
            if (units == UnitSystem.Metric)
            {
                return "kN";
            }
            else
            {
                return "lbf";
            }
        }

        public static string DistanceMmLabel(UnitSystem units)
        {
            if (units == UnitSystem.Metric)
            {
                return "mm";
            }
            else
            {
                return "in.";
            }
        }
        public static string DistanceCmLabel(UnitSystem units)
        {
            if (units == UnitSystem.Metric)
            {
                return "cm";
            }
            else
            {
                return "in.";
            }
        }

        /// <summary>
        /// Stored value is in mm, and the factor is inches per mm. For example, 300 mm shows as
        /// about 11.81 in.
        /// </summary>
        public static string DistaceMmConvert(double val, UnitSystem untis, string format = null)
        {
            if (untis == UnitSystem.Metric)
            {
                if (format != null)
                {
                    return val.ToString(format, CultureInfo.InvariantCulture);
                }
                return val.ToString(CultureInfo.InvariantCulture);
            }
            else if (untis == UnitSystem.Imperial)
            {
                var tVal = val * 0.0393701d;
                if (format != null)
                {
                    return tVal.ToString(format, CultureInfo.InvariantCulture);
                }
                return tVal.ToString(CultureInfo.InvariantCulture);
            }
            return val.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inches times 25.4 give mm, and the fallback is 300. The forward factor is rounded, so a
        /// round trip drifts slightly: 300 shows as 11.81103, which parses back to about 300.0002.
        /// </summary>
        public static double DistaceMmConvertBack(string val, UnitSystem untis)
        {
            double retVal = 300d;
            try
            {
                double tVal = double.Parse(val, CultureInfo.InvariantCulture);
                if (untis == UnitSystem.Metric)
                {
                    retVal = tVal;
                }
                if (untis == UnitSystem.Imperial)
                {
                    retVal = tVal * 25.4d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Stored value is in cm, and the factor is ten times the mm one. For example, 30 cm shows
        /// as about 11.81 in.
        /// </summary>
        public static string DistaceCmConvert(double val, UnitSystem untis, string format = null)
        {
            if (untis == UnitSystem.Metric)
            {
                if (format != null)
                {
                    return val.ToString(format, CultureInfo.InvariantCulture);
                }
                return val.ToString(CultureInfo.InvariantCulture);
            }
            else if (untis == UnitSystem.Imperial)
            {
                var tVal = val * 0.393701d;
                if (format != null)
                {
                    return tVal.ToString(format, CultureInfo.InvariantCulture);
                }
                return tVal.ToString(CultureInfo.InvariantCulture);
            }
            return val.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Multiplies inches by 2.54 to get cm, so "12" gives 30.48. Parse failures and unknown
        /// unit systems return 30.
        /// </summary>
        public static double DistaceCmConvertBack(string val, UnitSystem untis)
        {
            double retVal = 30d;
            try
            {
                double tVal = double.Parse(val, CultureInfo.InvariantCulture);
                if (untis == UnitSystem.Metric)
                {
                    retVal = tVal;
                }
                if (untis == UnitSystem.Imperial)
                {
                    retVal = tVal * 2.54d;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return retVal;
        }        
    }
}
