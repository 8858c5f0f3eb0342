/*
 * Sums sampled values by the trapezoidal rule. The last input and output are kept between calls,
 * so a long signal can be fed in chunks with continious set to true.
 */
namespace Ralvitra.Library.DataTypes
{
    public class ContinuesIntegrator
    {
        private readonly double SampleFrequency;
        private readonly double T2;

        private double ai1;
        private double vi1;

        public ContinuesIntegrator(double sampleFrequency)
        {
            this.SampleFrequency = sampleFrequency;
            T2 = 1.0 / (2.0 * SampleFrequency);
        }

        public double[] Integrate(bool continious, double[] a)
        {
            double[] v = new double[a.Length];
            if (!continious)
            {
                ai1 = 0;
                vi1 = 0;
            }
            for (int i = 0; i < a.Length; i++)
            {
                // This is one trapezoid step. With sampleFrequency 100, T2 is 0.005, so inputs 2
                // then 4 starting from rest give 0.01 and then 0.04.
                v[i] = ((a[i] + ai1) * T2) + vi1;
                vi1 = v[i];
                ai1 = a[i];
            }
            return v;
        }
    }
}
