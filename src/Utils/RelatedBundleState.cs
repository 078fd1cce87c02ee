namespace Ralnelix.Rc3dSuite.Installer.UI.Utils
{
    /// <summary>
    /// Version of an installed related bundle compared with this one.
    /// </summary>
    public enum RelatedBundleState
    {
        None,
        SameVersion,
        HigherVersion,
        LowerVersion
    }
}
