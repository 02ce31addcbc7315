using System.Collections.Generic;

using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared.SupportUI
    {
    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// This is the primary support UI. It decides which support UI to use based on the the defaultUiType. 
    ///
    /// </summary>
    public class Manager: ISupportUI
        {
        /// <summary>
        /// Keyed by UI type; Register overwrites an existing entry, so the last registration for a
        /// type wins.
        /// </summary>
        private static readonly Dictionary<UserInterfaceType, ISupportUI> supportUis;

        static Manager() {
            supportUis = new Dictionary<UserInterfaceType, ISupportUI>();
            NullSupportUI nullui = new NullSupportUI();

            // to set null:
            try {
                // Each registration sits in its own try so one failing UI constructor does not
                // stop the others from loading.
                Register(UserInterfaceType.None, nullui);
                }
            catch { }

            // to set null ( but allow wpf to replace it):
            try {
                // WpfSupportUI maps to the null UI until Register replaces it, so events of that
                // type show nothing rather than a not-loaded warning.
                Register(UserInterfaceType.WpfSupportUI, nullui);
                }
            catch { }

            // The console one
            try {
                Register(UserInterfaceType.ConsoleSupportUI, new ConsoleSupportUI());
                }
            catch { }

            // WinForms one.
            try {
                Register(UserInterfaceType.WinFormsSupportUI, new WinFormsSupportUI());
                }
            catch { }

            try {
                // Auto maps to a Manager, which resolves Auto to the client's DefaultUiType on
                // each event.
                Register(UserInterfaceType.AutoSupportUI, new Manager());
                }
            catch { }
            }

        public static void Register(UserInterfaceType uiType, ISupportUI ui) {
            supportUis[uiType] = ui;
            }


        // ReSharper disable once UnusedMember.Global
        public void EventFired(RedSupportEvent e) {
            UserInterfaceType uiType = e.UiType;

            if (uiType == UserInterfaceType.AutoSupportUI)
                uiType = RedSupportClient.DefaultSharedInstance.DefaultUiType;

            // A DefaultUiType of Auto would find this Manager again, so it counts as not loaded.
            if (uiType == UserInterfaceType.AutoSupportUI || !supportUis.ContainsKey(uiType)) {
                new RedSupportEvent().OccurredInUserCode().
                    Classify(EventLevel.WarningUnexpected, EventType.Configuration).
                    SetText("Default support UI of " + uiType +
                        " specified - but not loaded").AddData(DataType.EventCode,
                            EventCodes.RedSupport_SupportUINotLoaded).Fire();
                }
            else
                supportUis[uiType].EventFired(e);
            }

        // ReSharper disable once UnusedMember.Global
        public void EventAssignedSupportId(RedSupportEvent e) {
            UserInterfaceType uiType = e.UiType;

            if (uiType == UserInterfaceType.AutoSupportUI)
                uiType = RedSupportClient.DefaultSharedInstance.DefaultUiType;

            // A missing UI is ignored here, since EventFired already reports it.
            if (uiType == UserInterfaceType.AutoSupportUI || !supportUis.ContainsKey(uiType)) {
                }
            else
                supportUis[uiType].EventAssignedSupportId(e);
            }

        /// <summary>
        /// When the default ui is set - and it is the standard one - load that one.
        /// </summary>
        internal static void DefaultUISelected(UserInterfaceType defaultUiType) {
            // Only reports a missing registration; nothing is loaded or registered here.
            if (!supportUis.ContainsKey(defaultUiType)) {
                new RedSupportEvent().Classify(EventLevel.WarningUnexpected, EventType.Configuration).
                    SetText("Default support UI of " + defaultUiType + " specified - but not loaded").
                    AddData(DataType.EventCode, EventCodes.RedSupport_SupportUINotLoaded).Fire();
                }
            }
        }
    }
