namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    /// <summary>
    /// State of the check for a newer bundle; Unknown before any check.
    /// </summary>
    public enum BootStrapperUpdate
    {
        Unknown,
        Checking,
        Available,
        Failed
    }
}
