/*
 * Field and Lab calculation modes, with explicit values 0 and 1.
 */
namespace Ralvitra.Model.Settings
{
    public enum CalculationType
    {
        Field = 0,
        Lab = 1
    }
}
