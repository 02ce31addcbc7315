namespace RedSupport1.Shared.SupportUI
{
    /// <summary>
    /// Event code triaged user interface for notifications
    /// </summary>
    public interface ISupportUI
    {
        /// <summary>
        /// Invoked just before an event enters the upload queue
        /// </summary>
        /// <param name="e">The event instance</param>
        void EventFired(RedSupportEvent e);

        /// <summary>
        /// Invoked when an event has been assigned an InstanceUID by Support
        /// </summary>
        /// <param name="e">The event instance</param>
        void EventAssignedSupportId(RedSupportEvent e);
    }
}
