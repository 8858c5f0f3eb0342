/*
 * Holds the start point, scale and translation used by LinearTransformer. The identity factories
 * return (0, 1, 0), which leaves values unchanged. Clone copies the three values into a new
 * instance, so later setter calls on one don't affect the other.
 */
namespace Ralvitra.Library.DataTypes
{
	public class LinearTransformParameters<TType> where TType : struct
	{
		public LinearTransformParameters(TType startPoint, TType scaleFactor, TType translationFactor)
		{
			StartPoint = startPoint;
			ScaleFactor = scaleFactor;
			TranslationFactor = translationFactor;
		}

		public TType StartPoint { get; set; }
		public TType ScaleFactor { get; set; }
		public TType TranslationFactor { get; set; }

		public static LinearTransformParameters<float> IdentityFloat()
		{
			return new LinearTransformParameters<float>(0, 1, 0);
		}

		public static LinearTransformParameters<double> IdentityDouble()
		{
			return new LinearTransformParameters<double>(0, 1, 0);
		}

		public LinearTransformParameters<TType> Clone()
		{
			return new LinearTransformParameters<TType>(StartPoint, ScaleFactor, TranslationFactor);
		}
	}
}
