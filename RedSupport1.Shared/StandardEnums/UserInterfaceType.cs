namespace RedSupport1.Shared.StandardEnums
{
    /// <summary>
    /// Kind of user interface used to present support notifications
    /// </summary>
    public enum UserInterfaceType
    {
        /// <summary>
        /// The numeric values follow declaration order, so new members belong at the end.
        /// </summary>
        None,
        AutoSupportUI,
        WinFormsSupportUI,
        ConsoleSupportUI,
        WpfSupportUI,
        WebSupportUI,
    }
}
