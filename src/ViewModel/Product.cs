/*
 * Models one installer package as a bindable row: configuration data set once at load, plus
 * selection, install state, progress and package state that raise change notifications for the UI.
 * Install and InstallForBinding share one flag, but only the binding setter asks MainViewModel to
 * recompute its install-all state. CanEnable and the binding setter both read MainViewModel, so it
 * must be set before either is used.
 */
using System;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Ralnelix.Rc3dSuite.Installer.UI.ViewModel
{
    public class Product : Mvvm.BindableBase
    {
        /// <summary>
        /// Starts true so dependencies don't block CanEnable until something clears this.
        /// </summary>
        private bool _dependenciesSelected = true;
        public string[] Dependencies;
        public LaunchAction LaunchAction;

        private InstallState _installState;
        private double _progress;
        private PackageState _packageState;

        private bool _install;

        public MainWindowViewModel MainViewModel { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PId { get; set; }
        public int? ProductLicenceId { get; set; }
        public BootstrapperApplicationConfig.PackageType PackageType { get; set; }
        public string DownloadUrl { get; set; }
        public string Prerequisite { get; set; }
        public string ApplicationProcessName { get; set; }
        public int? RevitVersion { get; set; }
        public bool RevitVersionInstalled { get; set; }

        public bool InstallForBinding
        {
            get => Install;
            set
            {
                // Goes through Install so both properties notify, then lets the main view model
                // update its aggregate selection.
                Install = value;
                MainViewModel.UpdateInstallAllProducts();
            }
        }

        public bool Install
        {
            get => _install;
            set
            {
                _install = value;
                OnPropertyChanged(() => Install);
                OnPropertyChanged(() => InstallForBinding);
            }
        }

        private bool _dependencyInstall;

        public bool DependencyInstall
        {
            get => _dependencyInstall;
            set
            {
                _dependencyInstall = value;
                OnPropertyChanged(() => DependencyInstall);
            }
        }

        /// <summary>
        /// A silent install skips both the Revit and the version checks. Otherwise CurrentVersion
        /// must not be older than InstalledVersion: "2.1" against "2.0.5" gives 1, and an empty
        /// InstalledVersion parses to null and also gives 1, so both enable; an older current
        /// version gives -1. Only the DependenciesSelected setter announces a change to this.
        /// </summary>
        public bool CanEnable =>
            DependenciesSelected && (RevitVersionInstalled || MainViewModel.IsSetupSilentInstall) &&
            (MainViewModel.IsSetupSilentInstall || VersionUtils.CompareTo(CurrentVersion, InstalledVersion) > -1);

        public bool DependenciesSelected
        {
            get => _dependenciesSelected;
            set
            {
                _dependenciesSelected = value;
                OnPropertyChanged(() => DependenciesSelected);
                OnPropertyChanged(() => CanEnable);
            }
        }

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged(() => Progress);
            }
        }

        public InstallState InstallState
        {
            get => _installState;
            set
            {
                _installState = value;
                OnPropertyChanged(() => InstallState);
                OnPropertyChanged(() => InstallStateText);
            }
        }

        public string InstallStateText
        {
            get
            {
                // The uninstall wording reuses the install states, since the same Installing and
                // Installed values are set during an uninstall run.
                if (LaunchAction != LaunchAction.Uninstall) return InstallState.ToString();

                switch (InstallState)
                {
                    case InstallState.Installing:
                        return "Uninstalling";
                    case InstallState.Installed:
                        return "Uninstalled";
                    default:
                        return InstallState.ToString();
                }
            }
        }

        public string InstalledVersionDisplayText =>
            !string.IsNullOrWhiteSpace(InstalledVersion)
                ? VersionUtils.ToFormattedString(new Version(InstalledVersion))
                : string.Empty;

        public string CurrentVersionDisplayText =>
            !string.IsNullOrWhiteSpace(CurrentVersion)
                ? VersionUtils.ToFormattedString(new Version(CurrentVersion))
                : string.Empty;

        public PackageState PackageState
        {
            get => _packageState;
            set
            {
                _packageState = value;
                OnPropertyChanged(() => PackageState);
            }
        }

        public long InstalledSize { get; set; }

        public string InstalledVersion { get; set; }
        public string CurrentVersion { get; set; }
    }
}
