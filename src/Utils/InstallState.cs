namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    /// <summary>
    /// Progress of one product through download and install.
    /// </summary>
    public enum InstallState
    {
        None,
        Downloading,
        Installing,
        Installed,
        Skipped
    }
}
