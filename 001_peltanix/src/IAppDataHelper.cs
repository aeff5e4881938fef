namespace peltanix
{
    /// <summary>
    /// The installed app's version, from the platform (DependencyService).
    /// </summary>
    public interface IAppDataHelper
    {
        string GetApplicationVersion();
    }
}
