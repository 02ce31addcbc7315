/*
 * Kinds of component a RedSupportMarker can name; None is its default.
 */
namespace RedSupport1.Shared.StandardEnums
{
    public enum ComponentClass
    {
        None,
        GUI,
        WebService,
        WindowsService,
        ClassLibrary,
        WebSite,
        CommandLine,
    }
}
