/*
 * Two license tiers, Free at 0 and Paid at 1.
 */
namespace Ralvitra.Model.User
{
    public enum LicenseType
    {
        Free,
        Paid
    }
}
