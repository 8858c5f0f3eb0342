/*
 * Pairs a stored location with a map Position.
 */
using Xamarin.Forms.Maps;

namespace Ralvitra.Model.Location
{
	public class CommonLocationPair
	{
        public RalvitraLocation Location { get; set; }
        public Position LocationPin { get; set; }
	}
}
