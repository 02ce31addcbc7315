/*
 * Shows support events in one reusable WinForms popup, recreated once disposed, and passes a later
 * support id to it only while it is on screen; exceptions become new warning events instead of
 * propagating.
 */
using System;

using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared.SupportUI
    {
    // ReSharper disable once InconsistentNaming
    internal class WinFormsSupportUI: ISupportUI
        {
        /// <summary>
        /// Shared by both methods; null until the first event and replaced whenever found disposed.
        /// </summary>
        private RedSupportPopup popup;

        public void EventFired(RedSupportEvent e) {
            try {
                if (popup == null || popup.IsDisposed)
                    popup = new RedSupportPopup();
                // While the popup is already visible, later events are not passed to it, so it
                // shows only the event that opened it.
                if (!popup.Visible) {
                    popup.Show();
                    popup.EventFired(e);
                    }
                }
            catch (Exception ev) {
                new RedSupportEvent(ev).
                    Classify(EventLevel.WarningUnexpected, EventType.Configuration).
                    SetText("EventFired failed for WinFormsSupportUI: " + ev.Message).Fire();
                }
            }

        public void EventAssignedSupportId(RedSupportEvent e) {
            try {
                if (popup != null && !popup.IsDisposed && popup.Visible)
                    popup.GotSupportId(e);
                }
            catch (Exception ev) {
                new RedSupportEvent(ev).
                    Classify(EventLevel.WarningUnexpected, EventType.Configuration).
                    SetText("EventAssignedSupportId failed for WinFormsSupportUI: " + ev.Message).Fire();
                }
            }
        }
    }
