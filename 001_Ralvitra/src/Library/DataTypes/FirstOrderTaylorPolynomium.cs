/*
 * Mutable holder for a line's intercept and slope, plus a slope standard error that no constructor
 * sets, so it starts at its default.
 */
namespace Ralvitra.Library.DataTypes
{
	public class FirstOrderTaylorPolynomium<TType> where TType : struct 
	{
		public FirstOrderTaylorPolynomium()
		{
            Intercept = default(TType);
            Slope = default(TType);
		}

		public FirstOrderTaylorPolynomium(TType intercept, TType slope)
		{
			Intercept = intercept;
			Slope = slope;
		}

		public TType Intercept { get; set; }
		public TType Slope { get; set; }
		public TType SlopeStandardError { get; set; }
	}
}
