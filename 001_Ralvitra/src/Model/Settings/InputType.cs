/*
 * Input categories with fixed values 0 to 7; the three deflection entries end in Geo1 to Geo3.
 */
namespace Ralvitra.Model.Settings
{
    public enum InputType
    {
        Sessions = 0,
        Locations = 1,
        Drops = 2,
        Images = 3,
        DropsEmoduli = 4,
        DropsDeflectionGeo1 = 5,
        DropsDeflectionGeo2 = 6,
        DropsDeflectionGeo3 = 7
    }
}
