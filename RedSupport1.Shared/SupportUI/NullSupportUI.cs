/*
 * An ISupportUI whose two notification methods do nothing, so firing events produces no UI
 * response.
 */
namespace RedSupport1.Shared.SupportUI
{
    internal class NullSupportUI : ISupportUI
    {
        #region ISupportUI Members

        public void EventFired(RedSupportEvent e)
        {
        }

        public void EventAssignedSupportId(RedSupportEvent e)
        {
        }

        #endregion
    }
}
