/*
 * Shared display fields for menu entries; only derived types can be created.
 */
namespace Ralvitra.Model.Menu
{
	public abstract class BaseMenuItem : Prism.Mvvm.BindableBase
	{
		public string Icon { get; set; }
		public string Title { get; set; }
		public string Details { get; set; }
		public int Id { get; set; }
	}
}
