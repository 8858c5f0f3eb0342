namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the CenterMapToLocation event. Contains center the 
    /// coordinates as x, y and z values.
    /// </summary>
    public class CenterMapToLocationEventArgs
    {
        /// <summary>
        /// X, Y and Z of the location to centre the map on.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
