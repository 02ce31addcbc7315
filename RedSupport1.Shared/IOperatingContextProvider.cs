namespace RedSupport1.Shared
{
    /// <summary>
    /// This interface provides information about the user and the physical identity of the user
    /// </summary>
    public interface IOperatingContextProvider
    {
        /// <summary>
        /// Gets the username of the currently logged in user
        /// </summary>
        string GetUsername();

        /// <summary>
        /// Gets the roles of the currently logged in user (separate multiple roles by commas)
        /// </summary>
        string GetRoles();
    }
}
