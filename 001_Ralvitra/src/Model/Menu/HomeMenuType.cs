/*
 * Four home menu entries, Sessions, Map, Share and Export, valued 0 to 3.
 */
namespace Ralvitra.Model.Menu
{
    public enum HomeMenuType
    {
        Sessions,
        Map,
        Share,
        Export
    }
}
