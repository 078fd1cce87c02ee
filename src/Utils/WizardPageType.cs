namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    /// <summary>
    /// The pages of the setup wizard.
    /// </summary>
    public enum WizardPageType
    {
        Welcome,
        RegionPage,
        License,
        PackageList,
        ProgressPage,
        Summary,
        ReleaseNotes,
        BootStrapperUpdate
    }
}
