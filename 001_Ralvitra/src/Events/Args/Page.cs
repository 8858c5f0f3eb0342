/*
 * Two page identifiers, Menu at 0 and LocationImages at 1.
 */
namespace Ralvitra.Events.Args
{
    public enum Page
    {
        Menu,
        LocationImages
    }
}
