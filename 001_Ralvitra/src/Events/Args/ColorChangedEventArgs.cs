namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Container for event arguments for the event of a color changed
    /// </summary>
    public class ColorChangedEventArgs
    {
        /// <summary>
        /// Colour passed as a string.
        /// </summary>
        public string Color { get; set; }
    }
}
