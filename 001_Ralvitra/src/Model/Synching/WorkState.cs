namespace Ralvitra.Model.Synching
{
    /// <summary>
    /// Synching process state
    /// </summary>
    public enum WorkState
    {
        /// <summary>
        /// NowAllowed is 0, so a default WorkState reads as not allowed rather than Idle.
        /// </summary>
        NowAllowed,
        Idle,
        Working,
        Successful,
        Failed,
        SuccessfulWithWarning
    }
}
