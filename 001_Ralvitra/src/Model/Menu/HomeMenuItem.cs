/*
 * Home menu entry tagged with a menu type, plus a Processing flag that notifies bindings.
 */
using Prism.Mvvm;

namespace Ralvitra.Model.Menu
{
	public class HomeMenuItem : BaseMenuItem
	{
		public HomeMenuType MenuType { get; set; }

		bool processing;
		public bool Processing { get => processing; set => SetProperty(ref processing, value); }
	}
}
