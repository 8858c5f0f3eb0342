/*
 * Receives a picked color as a hex string and handles it asynchronously.
 */
using System.Threading.Tasks;

namespace Ralvitra.Pages.Component
{
    public interface IColorPickerPageViewModel
    {
        Task FireColorchanged(string colorHex);
    }
}
