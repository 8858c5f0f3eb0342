/*
 * Read-only view of a signal as three double arrays: froms, samples and tos.
 */
namespace Ralvitra.Library.DataTypes
{
    public interface ISignalFromTo
    {
        double[] Froms
        {
            get;
        }

        double[] Samples
        {
            get;
        }

        double[] Tos
        {
            get;
        }
    }
}
