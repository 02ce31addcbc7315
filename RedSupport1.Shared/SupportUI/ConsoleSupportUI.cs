using System;

namespace RedSupport1.Shared.SupportUI
{
    /// <summary>
    /// A UI that tells the user on the console that a problem is being reported, and its support id
    /// </summary>
    internal class ConsoleSupportUI : ISupportUI
    {
        #region ISupportUI Members

        public void EventFired(RedSupportEvent e)
        {
            Console.WriteLine("RedSupport: {0}: {1} - this problem is being reported", e.Level, e.Text);
        }

        public void EventAssignedSupportId(RedSupportEvent e)
        {
            Console.WriteLine("RedSupport: please quote support id {0}", e.SupportId);
        }

        #endregion
    }
}
