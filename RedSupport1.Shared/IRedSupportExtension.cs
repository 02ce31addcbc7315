namespace RedSupport1.Shared
{
    /// <summary>
    /// A Red Support extension that can be integrated into the client library
    /// </summary>
    public interface IRedSupportExtension
    {
        /// <summary>
        /// This function is called before the component is integrated into RedSupportClient
        /// </summary>
        void OnBeforeStartup();

        /// <summary>
        /// This function is called after the extension is integrated into RedSupportClient
        /// </summary>
        void OnAfterStartup();
    }
}
