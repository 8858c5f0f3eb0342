namespace Ralvitra.Events.Args
{
    /// <summary>
    /// Event arguments for the UserDropSettingsChanged event: the user whose drop settings changed.
    /// </summary>
    public class UserDropSettingsChangedEventArgs
    {
        /// <summary>
        /// Id of the user whose device settings are read again.
        /// </summary>
        public int UserId { get; set; }
    }
}
