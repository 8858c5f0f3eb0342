/*
 * Code-behind for a content page that only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvitra.Pages.Compaction
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CompactionInfoPage : ContentPage
	{
		public CompactionInfoPage()
		{
			InitializeComponent();
		}
	}
}
