/*
 * Drives a WiX Burn bootstrapper wizard for installing, updating or uninstalling a set of
 * products, and for preparing an offline silent-install folder. The constructor subscribes to
 * engine events and picks the starting page in WindowStates. Engine callbacks move through detect,
 * plan, apply and cache phases and update product and progress state, marshalling UI-bound changes
 * through ExecuteOnDispatcher. User choices such as region, licence acceptance, install folder and
 * product selection are written into engine string variables as they change. Unattended runs are
 * driven by SilentInstall, which reads a settings JSON; the offline-folder path writes that same
 * JSON and downloads package files with the Downloader library.
 */
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Downloader;
using DevExpress.Mvvm.Native;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Mvvm;
using Mvvm.Commands;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Text;
using System.Windows.Controls;
using LinqExtensions = DevExpress.Mvvm.Native.LinqExtensions;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace Ralnelix.Rc3dSuite.Installer.UI.ViewModel
{
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// Static, so every instance and any other code reading it share one value. The constructor
        /// overwrites it with the updater title only for Install launches whose CheckUpdates engine
        /// variable is 1; otherwise it becomes the installer title. It is used as the caption of
        /// every message box.
        /// </summary>
        public static string InstallerOrUpdaterTitle = string.Empty;

        /// <summary>
        /// Subfolder name used for package files whose download URL contains "/Packages/" when
        /// building the offline setup folder.
        /// </summary>
        public const string PackagesFolder = "Packages";
        /// <summary>
        /// Ordered wizard pages, indexed by CurrentPageIndex. The constructor may insert
        /// BootStrapperUpdate at index 0, so code uses Count - 2 rather than a fixed index to reach
        /// Summary. This works because Summary and ReleaseNotes always stay the last two entries.
        /// </summary>
        public List<WizardPageType> WindowStates { get; } = new List<WizardPageType>
        {
            WizardPageType.Welcome,
            WizardPageType.RegionPage,
            WizardPageType.License,
            WizardPageType.PackageList,
            WizardPageType.ProgressPage,
            WizardPageType.Summary,
            WizardPageType.ReleaseNotes
        };

        private readonly Engine _engine;
        private readonly InstallerUiBootstrapper _bootstrapper;
        private readonly DelegateCommand _recheckDiskSpaceCommand;
        private readonly DelegateCommand _installCommand;
        private readonly DelegateCommand _uninstallCommand;
        private readonly DelegateCommand _backCommand;
        private readonly DelegateCommand _nextCommand;
        private readonly DelegateCommand _closeCommand;
        private readonly DelegateCommand _updateCommand;
        private readonly DelegateCommand _silentInstallSetupCommand;
        /// <summary>
        /// Accepted values for RegionSelected; any other string, including null, makes
        /// IsRegionValid false during Install.
        /// </summary>
        private readonly List<string> _validRegions = new List<string>() { "region_uk", "region_us", "region_india", "region_canada", "region_gcc", "region_australia", "region_eu", "region_others"};

        private bool _installing;
        /// <summary>
        /// Set by OnDetectRelatedBundle and read by OnDetectComplete to refuse downgrades or switch
        /// a same-version run to Install.
        /// </summary>
        private RelatedBundleState _relatedBundleState;
        private string _currentPackage;
        private int _globalAcquireProgress;
        private int _globalInstallProgress;
        private BootStrapperUpdate _bootstrapperUpdate;
        private Version _latestUpdateVersion;
        private bool _isDownloadingBootstrapperUpdate;
        private int _currentPageIndex;
        private bool _licenseTermsAccepted;
        private string _applicationInstallPath;
        private string _startMenuGroup;
        private long _requiredDiskSpaceInSystemDrive;
        private long _availableDiskSpaceInSystemDrive;
        private long _requiredDiskSpaceInSelectedDrive;
        private long _availableDiskSpaceInSelectedDrive;
        private bool _isSetupSilentInstall;
        private int _overallSilentInstallDownloadProgress;
        private bool? _installAllProducts;
        private ComboBoxItem _region;
        private string _regionSelected;
        private bool _isRegionValid;

        /// <summary>
        /// Everything the constructor reads comes from the bootstrapper command line and engine
        /// variables, so it has to run after the engine has those values set.
        /// </summary>
        public MainWindowViewModel(InstallerUiBootstrapper bootstrapper)
        {
            _bootstrapper = bootstrapper;
            _engine = bootstrapper.Engine;
            InstallerOrUpdaterTitle = _bootstrapper.Command.Action == LaunchAction.Install && _engine.NumericVariables["CheckUpdates"] == 1
                 ? Resources.UpdaterTitle : Resources.InstallerTitle;

            ShowUpdatesScreen = _bootstrapper.Command.Action == LaunchAction.Install && _engine.NumericVariables["ShowUpdatesScreen"] == 1;

            // Modify launches are treated exactly like Install by the rest of the view model.
            LaunchAction = _bootstrapper.Command.Action == LaunchAction.Modify
                ? LaunchAction.Install
                : _bootstrapper.Command.Action;

            _recheckDiskSpaceCommand = new DelegateCommand(OnRecheckDiskSpace);
            // Install is blocked while an apply is running, when either drive lacks space, and on
            // the progress page during an uninstall.
            _installCommand = new DelegateCommand(OnInstall,
                () => !Installing && !IsInsufficientDiskSpace && !(CurrentWizardPageType == WizardPageType.ProgressPage && IsUninstall), false);
            _uninstallCommand = new DelegateCommand(OnUninstall, () => !Installing, false);
            _nextCommand = new DelegateCommand(OnNext, CanExecuteNextCommand, false);
            _backCommand = new DelegateCommand(OnBack, () => !Installing, false);
            // Once a cancel is requested, Close stays disabled until the Summary page is reached.
            _closeCommand = new DelegateCommand(OnClose, () =>
            {
                return !IsInstallationCancelled || CurrentWizardPageType == WizardPageType.Summary;
            }, false);
            _updateCommand = new DelegateCommand(OnUpdate, () => !Installing, false);
            _silentInstallSetupCommand = new DelegateCommand(OnSetupSilentInstall);

            // Handlers are attached before the product list is built, so any engine event that
            // arrives afterwards already finds ProductListViewModel assigned.
            SetupEventHandler();
            ProductListViewModel = new ProductListViewModel(this);

            // A quiet install (Display.None) returns here without setting the install folder, the
            // shortcut group or the start page. The engine's existing INSTALLFOLDER and
            // DIR_SHORTCUTS values are therefore left alone, and the run proceeds through
            // OnDetectComplete and SilentInstall instead.
            if ( LaunchAction == LaunchAction.Install && bootstrapper.Command.Display == Display.None)
            {
                return;
            }

            ApplicationInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "RALNELIX");
            StartMenuGroup = Resources.RALNELIX;

            if (ShowUpdatesScreen)
            {
                // Inserting at index 0 shifts every later page by one, which is why the start page
                // is looked up by type below rather than by a fixed index.
                WindowStates.Insert(0, WizardPageType.BootStrapperUpdate);
            }

            // Uninstall opens straight on Summary. Otherwise the update page is used when present,
            // and Welcome when it is not.
            CurrentPageIndex = WindowStates.IndexOf(
                _bootstrapper.Command.Action == LaunchAction.Uninstall
                ? WizardPageType.Summary : ShowUpdatesScreen ? WizardPageType.BootStrapperUpdate : WizardPageType.Welcome);
        }
          
        /// <summary>
        /// Validates and applies SilentInstallSettings.json for a quiet install. It returns false
        /// and calls Exit on the first failed check, in this order: host process running, invalid
        /// region, licence not accepted, empty product list, nothing newer to install, not enough
        /// disk space. The caller plans only when it returns true.
        /// </summary>
        public bool SilentInstall()
        {
            if (IsRevitRunning())
            {
                LogMessage($"Error: Revit {ProductListViewModel.Products[0].RevitVersion} must be closed to continue the silent installation.");
                _bootstrapper.Exit();
                return false;
            }

            // The settings file must sit in the bundle's original source folder. Its shape matches
            // what DownloadSilentInstallSetup writes: Basic.Region,
            // Basic.IAcceptRALNELIXEndUserLicenceAgreement and Install.Products[].Id/LicenseCode.
            dynamic jsonObject = JsonConvert.DeserializeObject(File.ReadAllText(Path.Combine(_engine.StringVariables["WixBundleOriginalSourceFolder"], "SilentInstallSettings.json")));
            if (jsonObject != null)
            {
                // Going through the property setter both writes the REGION engine variable and
                // recomputes IsRegionValid, which is checked on the next line.
                RegionSelected = jsonObject.Basic.Region;
                if (!IsRegionValid)
                {
                    LogMessage($"Error: The Region of the user is not valid to continue the silent installation.");
                    _bootstrapper.Exit();
                    return false;
                }

                // The setter also writes AGREETOEULA as "Yes" or "No" to the engine.
                LicenseTermsAccepted = jsonObject.Basic.IAcceptRALNELIXEndUserLicenceAgreement;
                if (!LicenseTermsAccepted)
                {
                    LogMessage($"Error: The end user licence must be accepted to continue the silent installation.");
                    _bootstrapper.Exit();
                    return false;
                }

                if(jsonObject.Install.Products.Count < 1)
                {
                    LogMessage($"Error: No product is listed/included in the json file to continue the silent installation.");
                    _bootstrapper.Exit();
                    return false;
                }

                // Each known product is matched to a JSON entry by exact ordinal Id comparison.
                // Products missing from the JSON are deselected, so the JSON list fully defines
                // the selection.
                var products = ((IEnumerable<dynamic>)jsonObject.Install.Products).ToList();
                foreach (var product in ProductListViewModel.Products)
                {
                    var productDetail = products.FirstOrDefault(p => string.CompareOrdinal(p.Id.Value, product.Id) == 0);
                    if (productDetail == null)
                    {
                        product.Install = false;
                    }
                    else
                    {
                        product.Install = true;
                        // The licence variable is chosen by substring of the product Id, tested in
                        // this order. An Id containing none of the three substrings is selected
                        // but gets no licence code.
                        if (product.Id.Contains("RC3D"))
                        {
                            _engine.StringVariables["LICENSECODE_RC3D"] = productDetail.LicenseCode.Value;
                        }
                        else if (product.Id.Contains("Markup"))
                        {
                            _engine.StringVariables["LICENSECODE_MARKUP"] = productDetail.LicenseCode.Value;
                        }
                        else if (product.Id.Contains("Extensions"))
                        {
                            _engine.StringVariables["LICENSECODE_EXTENSIONS"] = productDetail.LicenseCode.Value;
                        }
                    }
                }
            }

            // Only selected products count. If none of them has a CurrentVersion strictly greater
            // than its InstalledVersion, there is nothing to do and the run ends. This also covers
            // the case where no product matched the JSON.
            if (!ProductListViewModel.Products.Where(p => p.Install).ToList().Any(p => VersionUtils.CompareTo(p.CurrentVersion, p.InstalledVersion) > 0))
            {
                LogMessage($"Error: All the products selected for installation are already up-to-date.");
                _bootstrapper.Exit();
                return false;
            }

            // Fills in the Required and Available disk-space properties that
            // IsInsufficientDiskSpace reads next.
            PrepareForInstallation();
            if (IsInsufficientDiskSpace)
            {
                LogMessage($"Error: Not enough space is available on the disk(s). Please free up some space.");
                _bootstrapper.Exit();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one "Name (process.exe)" entry per product whose ApplicationProcessName is
        /// non-blank and has at least one live process. Products without a process name are never
        /// reported.
        /// </summary>
        public IReadOnlyCollection<string> FindRunningApplications()
        {
            return ProductListViewModel.Products
                .Where(p => !String.IsNullOrWhiteSpace(p.ApplicationProcessName) 
                    && Process.GetProcessesByName(p.ApplicationProcessName).Any()
            ).Select(p => p.Name + " (" + p.ApplicationProcessName + ".exe)").ToReadOnlyCollection();
        }

        /// <summary>
        /// Returns true when any product application is running, so the caller can stop. The list
        /// is always logged, but only a full-UI run shows it in a message box.
        /// </summary>
        public bool CheckApplicationsRunning()
        {
            var runningApplications = FindRunningApplications();

            if (!runningApplications.Any())
            {
                return false;
            }

            var message = Resources.ApplicationsRunningMessage
                          + runningApplications.Aggregate(string.Empty, (acc, appName) => acc + "\n" + appName);

            LogMessage(message);

            if (_bootstrapper.Command.Display == Display.Full)
            {
                MessageBox.Show(
                    message,
                    InstallerOrUpdaterTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );
            }

            return true;
        }

        /// <summary>
        /// Recomputes the tri-state "select all" value from the individual product checkboxes. Only
        /// eligible products count: all products while building the offline setup, otherwise those
        /// whose CurrentVersion is at least InstalledVersion. For example, with 3 eligible and 2
        /// selected, the value becomes null (indeterminate).
        /// </summary>
        public void UpdateInstallAllProducts()
        {
            var productsToUpdate = ProductListViewModel.Products
                                    .Where(p => IsSetupSilentInstall || VersionUtils.CompareTo(p.CurrentVersion, p.InstalledVersion) > -1)
                                    .ToReadOnlyCollection();

            var selectedCount = productsToUpdate.Count(p => p.Install);

            if (selectedCount == 0)
            {
                InstallAllProducts = false;
            }
            else if (selectedCount == productsToUpdate.Count)
            {
                InstallAllProducts = true;
            }
            else
            {
                InstallAllProducts = null;
            }
        }

        /// <summary>
        /// Parsed from the WixBundleVersion engine variable on every read, not cached.
        /// </summary>
        public Version Version => new Version(_bootstrapper.Engine.VersionVariables["WixBundleVersion"].ToString());

        public string VersionText => $"{Version.Major}.{Version.Minor}";

        /// <summary>
        /// The setter also raises LatestUpdateVersionText, since that text is derived from this
        /// value.
        /// </summary>
        public Version LatestUpdateVersion 
        {
            get => _latestUpdateVersion;
            set
            {
                _latestUpdateVersion = value;
                OnPropertyChanged(() => LatestUpdateVersion);
                OnPropertyChanged(() => LatestUpdateVersionText);
            }
        }

        public string LatestUpdateVersionText => VersionUtils.ToFormattedString(LatestUpdateVersion, 4);

        public ProductListViewModel ProductListViewModel { get; set; }

        /// <summary>
        /// The Welcome and update pages show the installer/updater title; every other page shows
        /// the bundle name, or an empty string when that is null.
        /// </summary>
        public string WindowTitle => (CurrentWizardPageType == WizardPageType.Welcome || CurrentWizardPageType == WizardPageType.BootStrapperUpdate)
                ? InstallerOrUpdaterTitle : _bootstrapper.BundleName ?? "";

        public ICommand BackCommand => _backCommand;

        public ICommand NextCommand => _nextCommand;

        public ICommand RecheckDiskSpaceCommand => _recheckDiskSpaceCommand;

        public ICommand InstallCommand => _installCommand;

        public ICommand UninstallCommand => _uninstallCommand;

        public ICommand CloseCommand => _closeCommand;

        public ICommand UpdateCommand => _updateCommand;

        public ICommand SilentInstallSetupCommand => _silentInstallSetupCommand;

        /// <summary>
        /// Throws if CurrentPageIndex is outside WindowStates, so every assignment to it is clamped
        /// by the navigation methods.
        /// </summary>
        public WizardPageType CurrentWizardPageType => WindowStates[CurrentPageIndex];

        public bool IsBack => CurrentPageIndex > 0;

        public bool IsNext => CurrentPageIndex < WindowStates.Count;

        /// <summary>
        /// Raises only the three derived Is... flags, which are what the update page binds to.
        /// </summary>
        public BootStrapperUpdate BootstrapperUpdate
        {
            get => _bootstrapperUpdate;
            set
            {
                _bootstrapperUpdate = value;
                OnPropertyChanged(() => IsCheckingForBootstrapperUpdate);
                OnPropertyChanged(() => IsBootstrapperUpdateAvailable);
                OnPropertyChanged(() => IsBootstrapperUpdateNotAvailable);
            }
        }

        public string BootstrapperUpdateLocation { get; set; }

        public bool IsDownloadingBootstrapperUpdate
        {
            get => _isDownloadingBootstrapperUpdate;
            set
            {
                _isDownloadingBootstrapperUpdate = value;
                OnPropertyChanged(() => IsDownloadingBootstrapperUpdate);
            }
        }

        /// <summary>
        /// Also raises CurrentWizardPageType because that property is computed from the index.
        /// </summary>
        public int CurrentPageIndex
        {
            get => _currentPageIndex;
            set
            {
                _currentPageIndex = value;
                OnPropertyChanged(() => CurrentPageIndex);
                OnPropertyChanged(() => CurrentWizardPageType);
            }
        }

        public bool IsRegionValid
        {
            get => _isRegionValid;
            private set
            {
                _isRegionValid = value;
                OnPropertyChanged(() => IsRegionValid);
            }
        }

        /// <summary>
        /// The engine REGION variable and IsRegionValid are updated only for Install launches. In
        /// other launch actions, IsRegionValid keeps its previous value.
        /// </summary>
        public string RegionSelected
        {
            get => _regionSelected;
            set
            {
                _regionSelected = value;
                OnPropertyChanged(() => RegionSelected);
                if (LaunchAction == LaunchAction.Install)
                {
                    _engine.StringVariables["REGION"] = value;
                    if (_validRegions.Contains(value))
                    {
                        IsRegionValid = true;
                        return;
                    }

                    IsRegionValid = false;
                }
            }
        }

        public bool LicenseTermsAccepted
        {
            get => _licenseTermsAccepted;
            set
            {
                _licenseTermsAccepted = value;
                OnPropertyChanged(() => LicenseTermsAccepted);
                if(LaunchAction == LaunchAction.Install)
                {
                    // The engine variable is rewritten on every change, so unticking the box sets
                    // it back to "No".
                    _engine.StringVariables["AGREETOEULA"] = value ? "Yes" : "No"; //set EULA for every change.
                }
            }
        }

        public LaunchAction LaunchAction { get; set; }

        public bool ShowUpdatesScreen { get; }

        public bool IsCheckingForBootstrapperUpdate => BootstrapperUpdate == BootStrapperUpdate.Checking;

        public bool IsBootstrapperUpdateAvailable => BootstrapperUpdate == BootStrapperUpdate.Available;

        public bool IsBootstrapperUpdateNotAvailable => BootstrapperUpdate == BootStrapperUpdate.Unknown;

        /// <summary>
        /// Command availability depends on this flag, so every change re-queries all the commands
        /// and the window title.
        /// </summary>
        public bool Installing
        {
            get => _installing;
            set
            {
                _installing = value;
                OnPropertyChanged(() => Installing);
                RaiseCommandStates();
            }
        }

        /// <summary>
        /// Set by OnClose, or by OnApplyComplete on a failed status. The progress handlers turn it
        /// into Result.Cancel on the next engine callback.
        /// </summary>
        public bool IsInstallationCancelled { get; set; }

        public string CurrentPackage
        {
            get => _currentPackage;
            set
            {
                _currentPackage = value;
                OnPropertyChanged(() => CurrentPackage);
            }
        }

        /// <summary>
        /// Only GlobalProgress is raised because the UI binds to the combined value, not to this
        /// component.
        /// </summary>
        public int GlobalAcquireProgress
        {
            get => _globalAcquireProgress;
            set
            {
                _globalAcquireProgress = value;
                OnPropertyChanged(() => GlobalProgress);
            }
        }

        public int GlobalInstallProgress
        {
            get => _globalInstallProgress;
            set
            {
                _globalInstallProgress = value;
                OnPropertyChanged(() => GlobalProgress);
            }
        }

        /// <summary>
        /// Produces a value on a 0–200 scale. Install adds download and execute percentages;
        /// uninstall and the offline setup download double a single percentage. For example,
        /// download 100 plus execute 40 gives 140, and an offline download at 25 gives 50.
        /// </summary>
        public int GlobalProgress => IsSetupSilentInstall ? OverallSilentInstallDownloadProgress * 2 : LaunchAction == LaunchAction.Install ? (GlobalAcquireProgress + GlobalInstallProgress) : GlobalInstallProgress * 2;

        public int OverallSilentInstallDownloadProgress
        {
            get => _overallSilentInstallDownloadProgress;
            set
            {
                _overallSilentInstallDownloadProgress = value;
                OnPropertyChanged(() => OverallSilentInstallDownloadProgress);
                OnPropertyChanged(() => GlobalProgress);
            }
        }

        /// <summary>
        /// Every assignment is pushed straight into the engine's INSTALLFOLDER variable, which the
        /// packages receive when applied.
        /// </summary>
        public string ApplicationInstallPath
        {
            get => _applicationInstallPath;
            set
            {
                _applicationInstallPath = value;
                _bootstrapper.Engine.StringVariables["INSTALLFOLDER"] = ApplicationInstallPath;
                OnPropertyChanged(() => ApplicationInstallPath);
            }
        }

        /// <summary>
        /// Mirrored into the DIR_SHORTCUTS engine variable on each set.
        /// </summary>
        public string StartMenuGroup
        {
            get => _startMenuGroup;
            set
            {
                _startMenuGroup = value;
                _bootstrapper.Engine.StringVariables["DIR_SHORTCUTS"] = StartMenuGroup;
                OnPropertyChanged(() => StartMenuGroup);
            }
        }

        public string DownloadUrlRoot => _bootstrapper.Engine.StringVariables["DownloadUrlRoot"];

        public string DownloadUrlBundle => _bootstrapper.Engine.StringVariables["DownloadUrlBundle"];

        /// <summary>
        /// Only an actual change is processed. In Install mode, REGION receives the item's Name
        /// when the licence is already accepted, and the "region_select_region" placeholder
        /// otherwise.
        /// </summary>
        public ComboBoxItem Region
        {
            get => _region;
            set
            {
                if (_region != value)
                {
                    _region = value;
                    OnPropertyChanged("Region");
                    if(LaunchAction == LaunchAction.Install)
                    {
                        _engine.StringVariables["REGION"] = _licenseTermsAccepted ? Region.Name : "region_select_region";
                    }
                }
            }
        }

        public InstallerUiBootstrapper Bootstrapper => _bootstrapper;

        public bool AnyInstallationSkipped => ProductListViewModel.Products.Any(p => p.InstallState == InstallState.Skipped);

        /// <summary>
        /// True only for an interactive Install where no product has a CurrentVersion greater than
        /// or equal to its InstalledVersion. OnSoftwareListPage uses it to jump straight to
        /// Summary.
        /// </summary>
        public bool AllProductsUpToDate =>  LaunchAction == LaunchAction.Install && !IsSetupSilentInstall && !ProductListViewModel.Products.Any(p => VersionUtils.CompareTo(p.CurrentVersion, p.InstalledVersion) > -1);

        public string ProductsInstalledTitle => LaunchAction == LaunchAction.Uninstall ? Resources.ProductsUninstalled : (IsSetupSilentInstall ? Resources.ProductsDownloaded : Resources.ProductsInstalled);

        public string AnyInstallationSkippedText => LaunchAction == LaunchAction.Uninstall ? Resources.ProductsUninstallationSkippedMessage : Resources.ProductsInstallationSkippedMessage;

        /// <summary>
        /// Drive roots such as "C:\"; UpdateDiskCost compares drives by these roots to decide
        /// whether both requirements fall on one drive.
        /// </summary>
        public string SystemDriveName => Path.GetPathRoot(Environment.SystemDirectory);

        public string SelectedDriveName => Path.GetPathRoot(ApplicationInstallPath);

        /// <summary>
        /// The four disk-space setters each raise their own property, the matching per-drive flag
        /// and IsInsufficientDiskSpace. They hold whole MiB values, as computed by UpdateDiskCost
        /// and OnRecheckDiskSpace.
        /// </summary>
        public long RequiredDiskSpaceInSystemDrive
        {
            get => _requiredDiskSpaceInSystemDrive;
            set
            {
                _requiredDiskSpaceInSystemDrive = value;
                OnPropertyChanged(() => RequiredDiskSpaceInSystemDrive);
                OnPropertyChanged(() => IsInsufficientSpaceInSystemDrive);
                OnPropertyChanged(() => IsInsufficientDiskSpace);
            }
        }

        public long AvailableDiskSpaceInSystemDrive
        {
            get => _availableDiskSpaceInSystemDrive;
            set
            {
                _availableDiskSpaceInSystemDrive = value;
                OnPropertyChanged(() => AvailableDiskSpaceInSystemDrive);
                OnPropertyChanged(() => IsInsufficientSpaceInSystemDrive);
                OnPropertyChanged(() => IsInsufficientDiskSpace);
            }
        }

        public long RequiredDiskSpaceInSelectedDrive
        {
            get => _requiredDiskSpaceInSelectedDrive;
            set
            {
                _requiredDiskSpaceInSelectedDrive = value;
                OnPropertyChanged(() => RequiredDiskSpaceInSelectedDrive);
                OnPropertyChanged(() => IsInsufficientSpaceInSelectedDrive);
                OnPropertyChanged(() => IsInsufficientDiskSpace);
            }
        }

        public long AvailableDiskSpaceInSelectedDrive
        {
            get => _availableDiskSpaceInSelectedDrive;
            set
            {
                _availableDiskSpaceInSelectedDrive = value;
                OnPropertyChanged(() => AvailableDiskSpaceInSelectedDrive);
                OnPropertyChanged(() => IsInsufficientSpaceInSelectedDrive);
                OnPropertyChanged(() => IsInsufficientDiskSpace);
            }
        }

        public bool IsInsufficientSpaceInSystemDrive => RequiredDiskSpaceInSystemDrive > AvailableDiskSpaceInSystemDrive;

        public bool IsInsufficientSpaceInSelectedDrive => RequiredDiskSpaceInSelectedDrive > AvailableDiskSpaceInSelectedDrive;

        public bool IsInsufficientDiskSpace => IsInsufficientSpaceInSystemDrive || IsInsufficientSpaceInSelectedDrive;

        public bool IsSetupSilentInstall
        {
            get => _isSetupSilentInstall;
            set
            {
                _isSetupSilentInstall = value;
                OnPropertyChanged(() => IsSetupSilentInstall);
            }
        }

        public bool IsUninstall => LaunchAction == LaunchAction.Uninstall;

        /// <summary>
        /// The checkbox-facing wrapper. Setting true or false applies the value to every product,
        /// while null (indeterminate) only stores the value. When selecting, a product is ticked
        /// only if its host version is installed, its current version is not older than the
        /// installed one, and the patch check passes. When building the offline setup, all three
        /// checks are waived.
        /// </summary>
        public bool? InstallAllProductsForBinding
        {
            get => InstallAllProducts;
            set
            {
                InstallAllProducts = value;

                if (!InstallAllProducts.HasValue)
                {
                    return;
                }

                (InstallAllProducts.Value ? ProductListViewModel.Products : ProductListViewModel.Products.Reverse())
                    .ForEach(p => p.Install = InstallAllProducts.Value && (p.RevitVersionInstalled || IsSetupSilentInstall)
                                              && (IsSetupSilentInstall || VersionUtils.CompareTo(p.CurrentVersion, p.InstalledVersion) > -1)
                                              && (IsSetupSilentInstall || RevitVersions.RevitInstalledVersions.IsRevitPatchInstalled(p)));
            }
        }

        public bool? InstallAllProducts
        {
            get => _installAllProducts;
            set
            {
                _installAllProducts = value;
                OnPropertyChanged(() => InstallAllProducts);
                OnPropertyChanged(() => InstallAllProductsForBinding);
            }
        }

        /// <summary>
        /// The recheck-disk and offline-setup commands are not refreshed here; they were created
        /// without a can-execute predicate.
        /// </summary>
        private void RaiseCommandStates()
        {
            _installCommand.RaiseCanExecuteChanged();
            _uninstallCommand.RaiseCanExecuteChanged();
            _backCommand.RaiseCanExecuteChanged();
            _nextCommand.RaiseCanExecuteChanged();
            _updateCommand.RaiseCanExecuteChanged();
            _closeCommand.RaiseCanExecuteChanged();

            OnPropertyChanged(() => WindowTitle);
        }

        /// <summary>
        /// All engine events are wired here, once, from the constructor. Subscribing again would
        /// run every handler twice per event.
        /// </summary>
        private void SetupEventHandler()
        {
            _bootstrapper.DetectBegin += OnDetectBegin;
            _bootstrapper.DetectRelatedBundle += OnDetectRelatedBundle;
            _bootstrapper.DetectComplete += OnDetectComplete;
            _bootstrapper.PlanPackageBegin += OnPlanPackageBegin;
            _bootstrapper.PlanPackageComplete += (sender, args) => LogEvent(args);
            _bootstrapper.PlanComplete += OnPlanComplete;
            _bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
            _bootstrapper.ExecutePackageBegin += OnExecutePackageBegin;
            _bootstrapper.ExecutePackageComplete += OnExecutePackageComplete;
            _bootstrapper.ExecuteProgress += OnExecuteProgress;
            _bootstrapper.CacheAcquireProgress += OnCacheAcquireProgress;
            _bootstrapper.CacheAcquireBegin += OnCacheAcquireBegin;
            _bootstrapper.CacheAcquireComplete += OnCacheAcquireComplete;
            _bootstrapper.CacheVerifyComplete += OnCacheVerifyComplete;
            _bootstrapper.DetectUpdate += OnDetectUpdate;
            _bootstrapper.DetectUpdateBegin += OnDetectUpdateBegin;
            _bootstrapper.DetectUpdateComplete += OnDetectUpdateComplete;
            _bootstrapper.DetectPackageBegin += (sender, args) => LogEvent(args);
            _bootstrapper.DetectRelatedMsiPackage += OnDetectRelatedMsiPackage;
            _bootstrapper.ApplyBegin += OnApplyBegin;
            _bootstrapper.Progress += OnProgress;
            _bootstrapper.ApplyComplete += OnApplyComplete;
            _bootstrapper.ResolveSource += OnResolveSource;
            _bootstrapper.Error += OnError;
            _bootstrapper.RestartRequired += (sender, args) => LogEvent(args);
        }

        /// <summary>
        /// On the first negative status, marks the check Failed and restarts detection; the Failed
        /// guard stops this from looping. Otherwise an uninstall, or a check that never found an
        /// update and is still Checking, ends as Unknown.
        /// </summary>
        private void OnDetectUpdateComplete(object d, DetectUpdateCompleteEventArgs ea)
        {
            LogEvent(ea);
            if (BootstrapperUpdate != BootStrapperUpdate.Failed
                && ea.Status < 0)
            {
                LogMessage($"Failed to detect updates, status: {ea.Status}");
                BootstrapperUpdate = BootStrapperUpdate.Failed;
                _bootstrapper.Engine.Detect();
            }
            else if (_bootstrapper.Command.Action == LaunchAction.Uninstall || BootstrapperUpdate == BootStrapperUpdate.Checking)
            {
                BootstrapperUpdate = BootStrapperUpdate.Unknown;
            }
        }

        /// <summary>
        /// The check is only marked Checking for fresh or Add/Remove Programs launches, when it has
        /// not already failed, when not uninstalling, and when the update screen is shown. In every
        /// other case Result is left untouched.
        /// </summary>
        private void OnDetectUpdateBegin(object d, DetectUpdateBeginEventArgs ea)
        {
            LogEvent(ea);
            if (_bootstrapper.Command.Resume == ResumeType.None || _bootstrapper.Command.Resume == ResumeType.Arp)
            {
                if (BootstrapperUpdate != BootStrapperUpdate.Failed && _bootstrapper.Command.Action != LaunchAction.Uninstall && ShowUpdatesScreen)
                {
                    BootstrapperUpdate = BootStrapperUpdate.Checking;
                    ea.Result = Result.Ok;
                }
            }
        }

        private void OnDetectUpdate(object d, DetectUpdateEventArgs ea)
        {
            LogEvent(ea);
            LogMessage($"Bundle Version : {ea.Version} @ \"{ea.UpdateLocation}\", Current Version: {Version}");
            if (ea.Version > Version)
            {
                BootstrapperUpdateLocation = ea.UpdateLocation;
                _bootstrapper.Engine.SetUpdate(null, ea.UpdateLocation, ea.Size, UpdateHashType.None, null);
                BootstrapperUpdate = BootStrapperUpdate.Available;
                LatestUpdateVersion = ea.Version;
                ea.Result = Result.Ok;
            }
            else if (ea.Version <= Version)
            {
                BootstrapperUpdate = BootStrapperUpdate.Unknown;
                ea.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// A non-zero status with no handler-chosen Result marks that package's product as failed
        /// in the list.
        /// </summary>
        private void OnCacheAcquireComplete(object d, CacheAcquireCompleteEventArgs ea)
        {
            LogEvent(ea);
            if (ea.Result == Result.None && ea.Status != 0)
            {
                ProductListViewModel.SetProductInstallationFailed(ea.PackageOrContainerId);
            }
        }

        private void OnCacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
            LogEvent(e);
            if (e.Result == Result.None && e.Status != 0)
            {
                ProductListViewModel.SetProductInstallationFailed(e.PackageId);
            }
        }

        private void OnCacheAcquireBegin(object d, CacheAcquireBeginEventArgs ea)
        {
            LogEvent(ea);
            _bootstrapper.ExecuteOnDispatcher(() =>
            {
                ProductListViewModel.SetProductDownloadStart(ea.PackageOrContainerId);
                CurrentPackage = ea.PackageOrContainerId;
            });
        }

        /// <summary>
        /// A cancel requested from OnClose is reported back to the engine through Result.Cancel on
        /// the next progress tick.
        /// </summary>
        private void OnCacheAcquireProgress(object d, CacheAcquireProgressEventArgs ea)
        {
            LogEvent(ea);
            if (IsInstallationCancelled)
            {
                ea.Result = Result.Cancel;
            }

            _bootstrapper.ExecuteOnDispatcher(() =>
            {
                ProductListViewModel.SetProductInstallProgress(ea.PackageOrContainerId, ea.OverallPercentage);
                GlobalAcquireProgress = ea.OverallPercentage;
            });
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            LogEvent(e);
            _bootstrapper.Alert(e.PackageId + " " + e.ErrorMessage);
        }

        /// <summary>
        /// When the expected local payload is missing but a download URL is known, the engine is
        /// told to download it instead of prompting for a source.
        /// </summary>
        private void OnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            LogEvent(e);
            if (!File.Exists(e.LocalSource) && !string.IsNullOrEmpty(e.DownloadSource))
            {
                e.Result = Result.Download;
            }
        }

        /// <summary>
        /// The three rules are applied in order, so a later rule overrides an earlier one.
        /// Unselected non-dependency packages are skipped on install. A selected package whose
        /// current and installed versions compare equal is repaired. Every package is skipped on
        /// uninstall when the BootstrapperUpgrade engine variable is 1. Packages with no matching
        /// product keep the engine's default state.
        /// </summary>
        private void OnPlanPackageBegin(object d, PlanPackageBeginEventArgs ea)
        {
            LogEvent(ea);
            var product = ProductListViewModel.GetProduct(ea.PackageId);

            if (product == null)
            {
                return;
            }

            if (!product.DependencyInstall && !product.Install && LaunchAction == LaunchAction.Install)
            {
                ea.State = RequestState.None;
            }

            if (product.Install && LaunchAction == LaunchAction.Install && VersionUtils.CompareTo(product.CurrentVersion, product.InstalledVersion) == 0)
            {
                ea.State = RequestState.Repair;
            }

            if (LaunchAction == LaunchAction.Uninstall && _engine.NumericVariables["BootstrapperUpgrade"] == 1)
            {
                ea.State = RequestState.None;
            }
        }

        private void OnDetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            LogMessage($"Detected Related Package {e.ProductCode} ({e.PackageId} at version {e.Version} which is a {e.Operation}");
            var product = ProductListViewModel.GetProduct(e.PackageId);
            if (product != null)
            {
                // The installed version stored here is what the version comparisons in selection,
                // planning and the up-to-date checks use.
                product.InstalledVersion = e.Version.ToString();
            }
        }

        private void OnApplyBegin(object d, ApplyBeginEventArgs ea)
        {
            // Switching Installing on the dispatcher also disables Back, Next, Install, Uninstall
            // and Update through RaiseCommandStates.
            _bootstrapper.ExecuteOnDispatcher(() => Installing = true);
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            LogEvent(e);
            if (IsInstallationCancelled)
            {
                e.Result = Result.Cancel;
            }

            // While the bundle is applying its own self-update, the wizard window is closed on the
            // first progress event.
            if (IsDownloadingBootstrapperUpdate)
            {
                _bootstrapper.CloseWindow();
            }
        }

        /// <summary>
        /// Quiet and embedded runs, and self-update runs, log any restart requirement and exit
        /// immediately. Interactive runs record a negative status as cancelled, show a restart
        /// prompt if needed, and move to Summary.
        /// </summary>
        private void OnApplyComplete(object d, ApplyCompleteEventArgs ea)
        {
            LogEvent(ea);
            _bootstrapper.ExecuteOnDispatcher(() => Installing = false);

            if ((_bootstrapper.Command.Display != Display.Full && _bootstrapper.Command.Display != Display.Passive) || IsDownloadingBootstrapperUpdate)
            {
                if (ea.Restart == ApplyRestart.RestartRequired)
                {
                    LogMessage(Resources.RestartRequiredMessage);
                }

                _bootstrapper.Exit();
                return;
            }

            IsInstallationCancelled |= ea.Status < 0;
            _bootstrapper.ExecuteOnDispatcher(() =>
            {
                if (ea.Restart == ApplyRestart.RestartRequired)
                {
                    MessageBox.Show(_bootstrapper.MainWindow,Resources.RestartRequiredMessage,
                        InstallerOrUpdaterTitle, MessageBoxButton.OK,MessageBoxImage.Asterisk);
                }
            });

            // Count - 2 is always Summary because ReleaseNotes is the last page.
            CurrentPageIndex = WindowStates.Count - 2;
            RaiseCommandStates();
        }

        private void OnExecuteProgress(object d, ExecuteProgressEventArgs ea)
        {
            LogEvent(ea);
            if (IsInstallationCancelled)
            {
                ea.Result = Result.Cancel;
            }

            _bootstrapper.ExecuteOnDispatcher(() =>
            {
                ProductListViewModel.SetProductInstallProgress(ea.PackageId, ea.OverallPercentage);
                GlobalInstallProgress = ea.OverallPercentage;
            });
        }

        /// <summary>
        /// Status 0 marks the product complete. A failure is only recorded when no handler overrode
        /// Result, mirroring the cache handlers.
        /// </summary>
        private void OnExecutePackageComplete(object d, ExecutePackageCompleteEventArgs ea)
        {
            LogEvent(ea);
            _bootstrapper.ExecuteOnDispatcher(() =>
            {
                if (ea.Status == 0)
                {
                    ProductListViewModel.SetProductInstallationComplete(ea.PackageId);
                }
                else if (ea.Result == Result.None)
                {
                    ProductListViewModel.SetProductInstallationFailed(ea.PackageId);
                }

                CurrentPackage = string.Empty;
            });
        }

        private void OnExecutePackageBegin(object d, ExecutePackageBeginEventArgs ea)
        {
            LogEvent(ea);
            _bootstrapper.ExecuteOnDispatcher(() =>
            {
                ProductListViewModel.SetProductInstallationStart(ea.PackageId);
                CurrentPackage = ea.PackageId;
            });
        }

        /// <summary>
        /// The package state is recorded for every package. During uninstall, products whose
        /// package is not Present are also removed from both lists, so only installed products are
        /// shown and planned.
        /// </summary>
        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs ea)
        {
            LogMessage($"Package {ea.PackageId} Detected in State {ea.State}");
            ProductListViewModel.SetPackageState(ea.PackageId, ea.State);

            if (_bootstrapper.Command.Action == LaunchAction.Uninstall && ea.State != PackageState.Present)
            {
                _bootstrapper.ExecuteOnDispatcher(() =>
                {
                    var product = ProductListViewModel.GetProduct(ea.PackageId);
                    ProductListViewModel.Products.Remove(product);
                    ProductListViewModel.ProductsSelected.Remove(product);
                });
            }
        }

        /// <summary>
        /// Planning success immediately starts Apply, with the main window as parent for any engine
        /// UI. A failed plan leaves the wizard where it is.
        /// </summary>
        private void OnPlanComplete(object d, PlanCompleteEventArgs ea)
        {
            LogEvent(ea);
            if (ea.Status >= 0)
            {
                _engine.Apply(_bootstrapper.MainWindowHandle);
            }
        }

        /// <summary>
        /// Uninstall always plans after detection; with full UI, the user must confirm first, and
        /// "No" exits. For other actions, a successful detect checks the related-bundle state, then
        /// auto-plans when there is no full UI, or for a Layout launch. A full-UI install waits for
        /// the user to press Install.
        /// </summary>
        private void OnDetectComplete(object s, DetectCompleteEventArgs ea)
        {
            LogEvent(ea);
            if (_bootstrapper.Command.Action == LaunchAction.Uninstall)
            {
                if (_bootstrapper.Command.Display == Display.Full)
                {
                    _bootstrapper.ExecuteOnDispatcher(() =>
                    {
                        if (MessageBox.Show(Resources.ConfirmUninstallMessage, InstallerOrUpdaterTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            _bootstrapper.Exit();
                            return;
                        }
                        _engine.Log(LogLevel.Verbose, "Plan uninstall");
                        _engine.Plan(LaunchAction.Uninstall);
                    });
                }
                else
                {
                    _engine.Log(LogLevel.Verbose, "Plan uninstall");
                    _engine.Plan(LaunchAction.Uninstall);
                }
            }
            else if (ea.Status >= 0)
            {
                if (_relatedBundleState == RelatedBundleState.HigherVersion)
                {
                    // Only a full-UI run shows the error and closes here; a non-full run still
                    // falls through to the automatic plan below.
                    const string msg = "Downgrading is not supported.";
                    _engine.Log(LogLevel.Verbose, msg);
                    if (_bootstrapper.Command.Display == Display.Full)
                    {
                        _bootstrapper.ShowErrorAndClose(msg);
                    }
                }
                else if (_relatedBundleState == RelatedBundleState.SameVersion)
                {

                    if (_bootstrapper.Command.Display == Display.Full)
                    {
                        // Reinstalling the same bundle version is treated as a normal Install
                        // rather than the launch action it came in with.
                        LaunchAction = LaunchAction.Install;
                    }
                }

                if (_bootstrapper.Command.Display != Display.Full)
                {
                    _engine.Log(LogLevel.Verbose, "Non interactive Invoking automatic plan for non-interactive mode.");
                    // A Display.None run must pass SilentInstall first; when it fails,
                    // SilentInstall has already called Exit, so nothing is planned.
                    if (_bootstrapper.Command.Display == Display.None && !SilentInstall())
                    {
                        return;
                    }

                    _engine.Plan(LaunchAction);
                }
                else if (_bootstrapper.Command.Action == LaunchAction.Layout)
                {
                    _engine.Plan(LaunchAction);
                }
            }
        }

        /// <summary>
        /// Maps the engine's relation to a simple state. Operations other than the ones listed
        /// leave the previous state unchanged, and the last related bundle reported wins.
        /// </summary>
        private void OnDetectRelatedBundle(object d, DetectRelatedBundleEventArgs ea)
        {
            LogEvent(ea);
            if (ea.Operation == RelatedOperation.None)
            {
                _relatedBundleState = RelatedBundleState.SameVersion;
            }

            if (ea.Operation == RelatedOperation.Downgrade)
            {
                _relatedBundleState = RelatedBundleState.HigherVersion;
            }

            if (ea.Operation == RelatedOperation.MajorUpgrade || ea.Operation == RelatedOperation.MinorUpdate)
            {
                _relatedBundleState = RelatedBundleState.LowerVersion;
            }

            LogMessage($"Related bundle state {_relatedBundleState}");
        }

        private void OnDetectBegin(object d, DetectBeginEventArgs ea)
        {
            LogEvent(ea);
        }

        /// <summary>
        /// Refreshes only the available space. The required values from the last UpdateDiskCost
        /// stay as they were, so the insufficient-space flags are recomputed against them.
        /// </summary>
        private void OnRecheckDiskSpace()
        {
            var systemDriveInfo = new DriveInfo(Environment.SystemDirectory);
            var selectedDriveInfo = new DriveInfo(ApplicationInstallPath);
            // Bytes are converted to whole MiB, rounded down; for example, 5,368,709,120 bytes
            // becomes 5120.
            AvailableDiskSpaceInSystemDrive = (long)Math.Floor(systemDriveInfo.AvailableFreeSpace / Math.Pow(1024, 2));
            AvailableDiskSpaceInSelectedDrive = (long)Math.Floor(selectedDriveInfo.AvailableFreeSpace / Math.Pow(1024, 2));
        }

        /// <summary>
        /// The checks run in this order: offline-setup mode downloads instead of installing, then
        /// running product applications, then the host process. Only when all pass is the engine
        /// asked to plan.
        /// </summary>
        private void OnInstall()
        {
            if (IsSetupSilentInstall)
            {
                DownloadSilentInstallSetup();
                return;
            }

            if (CheckApplicationsRunning())
            {
                return;
            }

            if (IsRevitRunning())
            {
                ShowCloseRevitMessage(Resources.CloseRevitToInstall);
                return;
            }

            _engine.Plan(LaunchAction);
        }

        /// <summary>
        /// async void, so failures are handled inside: any exception is logged, shown and ends the
        /// bootstrapper. After the try block, Installing is reset and the wizard advances one page.
        /// </summary>
        private async void DownloadSilentInstallSetup()
        {
            try
            {
                // The anonymous object's property names form the JSON contract that SilentInstall
                // reads back, so renaming any of them breaks quiet installs from this folder. Each
                // selected product is written with LicenseCode "0".
                var model = new
                {
                    Basic = new
                    {
                        Version = Version.ToString(4),
                        RevitVersion = ProductListViewModel.ProductsSelected[0].RevitVersion,
                        Region = Region.Name,
                        IAcceptRALNELIXEndUserLicenceAgreement = LicenseTermsAccepted
                    },
                    Install = new
                    {
                        Products = ProductListViewModel.ProductsSelected.Where(p => p.Install).Select(p => new { Id = p.Id, LicenseCode = "0" }).ToArray()
                    }
                };
                string downloadFolder;

                using (var folderSelectionDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderSelectionDialog.Description = Resources.DownloadForOfflineFolderSelectionMessage;
                    if (folderSelectionDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    // The setup goes into a fixed-name subfolder of the chosen folder, not into
                    // the chosen folder itself.
                    downloadFolder = Path.Combine(folderSelectionDialog.SelectedPath, Resources.ApplicationFolder);
                }

                if (Directory.Exists(downloadFolder))
                {
                    if (MessageBox.Show($"The silent installation setup download folder '{downloadFolder}' already exists. The content in the folder will be deleted.\n\nDo you want to continue...?", InstallerOrUpdaterTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                    {
                        _bootstrapper.Exit();
                        return;
                    }

                    // After confirmation, the existing folder and all its contents are deleted
                    // recursively before being recreated.
                    Directory.Delete(downloadFolder, true);
                }

                Directory.CreateDirectory(downloadFolder);
                File.WriteAllText(Path.Combine(downloadFolder, "SilentInstallSettings.json"), JsonConvert.SerializeObject(model, Formatting.Indented));

                var executingPath = System.Windows.Forms.Application.ExecutablePath;
                var executableFileName = Path.GetFileName(executingPath);
                // The running bundle executable is copied next to the settings file so the folder
                // can run on its own. File.Copy without overwrite is safe here because the folder
                // was just created empty.
                File.Copy(executingPath, Path.Combine(downloadFolder, executableFileName));
                // Set before the download so Back, Next and Install are disabled and OnClose asks
                // before exiting.
                Installing = true;
                await DownloadPackagesForSilentInstallSetup(downloadFolder);

            }
            catch (Exception e)
            {
                LogMessage(e.Message);
                MessageBox.Show(e.Message, InstallerOrUpdaterTitle);
                _bootstrapper.Exit();
            }
            finally
            {
                Installing = false;
            }

            OnNext();
        }

        /// <summary>
        /// Starts one download per selected or dependency product in parallel and returns a task
        /// that completes when all of them finish. Products whose DownloadUrl yields no file name
        /// are skipped, but they still count in the progress average.
        /// </summary>
        private Task DownloadPackagesForSilentInstallSetup(string downloadFolder)
        {
            // Configure download
            var downloaderConfiguration = new DownloadConfiguration
            {
                BufferBlockSize = 10240,
                MaxTryAgainOnFailover = int.MaxValue, // maximum number of tries before failing
                OnTheFlyDownload = false, // caching in-memory or not?
                Timeout = 5000, // timeout (millisecond) per stream block reader
                RequestConfiguration =
                {
                    Accept = "*/*",
                    AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
                    CookieContainer = new CookieContainer(),
                    Headers = new WebHeaderCollection(),
                    KeepAlive = false,
                    ProtocolVersion = HttpVersion.Version11,
                    UseDefaultCredentials = false,
                    UserAgent = $"{WindowTitle} {Version}"
                }
            };

            // Resets the -1 value set by OnSetupSilentInstall so the progress bar starts from
            // zero.
            OverallSilentInstallDownloadProgress = 0;

            // Dependencies are downloaded as well, so the offline folder holds everything the
            // planner may schedule.
            var packagesToDownload = ProductListViewModel.Products.Where(p => p.Install || p.DependencyInstall).ToList();
            packagesToDownload.ForEach(p =>
            {
                p.Progress = 0;
                p.InstallState = InstallState.Downloading;
            });

            var downloadTasks = new List<Task>();
            packagesToDownload.ForEach(p =>
            {
                string filename;
                if (string.IsNullOrWhiteSpace(filename = Path.GetFileName(p.DownloadUrl)))
                {
                    return;
                }

                // Each product gets its own DownloadService, but all of them share the one
                // configuration object.
                var downloader = new DownloadService(downloaderConfiguration);

                downloader.ChunkDownloadProgressChanged += (s, e) =>
                {
                    p.Progress = e.ProgressPercentage;
                    // A float comparison with tolerance is used to mark the product as done once
                    // its percentage reaches 100.
                    if (Math.Abs(e.ProgressPercentage - 100) < 0.00001)
                    {
                        p.InstallState = InstallState.Installed;
                    }

                    // Overall progress is the integer average of all product progress values. For
                    // example, 100, 50 and 0 over three products gives 150 / 3 = 50.
                    OverallSilentInstallDownloadProgress = packagesToDownload.Sum(pd => (int)pd.Progress) / packagesToDownload.Count;
                };

                // URLs containing "/Packages/" go into the Packages subfolder; all others go into
                // the setup folder root.
                var path = p.DownloadUrl.Contains("/Packages/") ? Path.Combine(downloadFolder, PackagesFolder, filename) : Path.Combine(downloadFolder, filename);
                downloadTasks.Add(downloader.DownloadFileTaskAsync(p.DownloadUrl, path));
            });

            return Task.WhenAll(downloadTasks);
        }

        private void OnUninstall()
        {
            _engine.Plan(LaunchAction);
        }

        /// <summary>
        /// While work is running, the user is asked to confirm. For an offline-setup download,
        /// confirming exits at once. For an engine apply, it only sets the cancel flag, which the
        /// progress handlers forward as Result.Cancel. When idle, Close exits directly.
        /// </summary>
        private void OnClose()
        {
            if (Installing)
            {
                if (MessageBox.Show(IsSetupSilentInstall ? Resources.DownloadForOfflineInProgressMessage : (LaunchAction == LaunchAction.Uninstall ? Resources.UninstallInProgressMessage : Resources.InstallationInProgressMessage), InstallerOrUpdaterTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (IsSetupSilentInstall)
                    {
                        _bootstrapper.Exit();
                        return;
                    }
                    IsInstallationCancelled = true;
                }
            }
            else
            {
                _bootstrapper.Exit();
            }
        }

        /// <summary>
        /// From ReleaseNotes, Back always lands on index 0: the index is set to 0, then 0 - 1 is
        /// clamped back to 0. Returning to Welcome leaves offline-setup mode.
        /// </summary>
        private void OnBack()
        {
            if (CurrentWizardPageType == WizardPageType.ReleaseNotes)
            {
                CurrentPageIndex = 0;
            }

            var previousPageIndex = CurrentPageIndex - 1;
            CurrentPageIndex = previousPageIndex < 0 ? 0 : previousPageIndex;

            if (CurrentWizardPageType == WizardPageType.Welcome)
            {
                IsSetupSilentInstall = false;
            }

            RaiseCommandStates();
        }

        /// <summary>
        /// Next is always disabled during an apply. The region, licence and product pages each
        /// require their own input, and every other page allows Next.
        /// </summary>
        private bool CanExecuteNextCommand()
        {

            if (!Installing)
            {
                if (CurrentWizardPageType == WizardPageType.RegionPage)
                {
                    return IsRegionValid;
                }

                if (CurrentWizardPageType == WizardPageType.License)
                {
                    return LicenseTermsAccepted;
                }

                if (CurrentWizardPageType == WizardPageType.PackageList)
                {
                    return ProductListViewModel.Products.Any(p => p.Install);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Entering RegionPage is refused with an error when no product's host version is
        /// installed, unless building the offline setup. Moving past the last page is clamped to
        /// Summary, and arriving on PackageList or ProgressPage runs that page's preparation.
        /// </summary>
        internal void OnNext()
        {
            var nextPageIndex = CurrentPageIndex + 1;
            if(nextPageIndex < WindowStates.Count && WindowStates[nextPageIndex] == WizardPageType.RegionPage && !IsSetupSilentInstall)
            {
                if (!ProductListViewModel.Products.Any(p => p.RevitVersionInstalled))
                {
                    MessageBox.Show(string.Format(Resources.RevitNotInstalled, ProductListViewModel.Products[0].RevitVersion), InstallerOrUpdaterTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            CurrentPageIndex = nextPageIndex < WindowStates.Count ? nextPageIndex : WindowStates.Count - 2;
            switch (WindowStates[CurrentPageIndex])
            {
                case WizardPageType.PackageList:
                {
                    OnSoftwareListPage();
                    break;
                }
                case WizardPageType.ProgressPage:
                {
                    OnProgressPage();
                    break;
                }
            }
            RaiseCommandStates();
        }

        private void OnSoftwareListPage()
        {
            // Assigning through the binding property applies "select all" to every eligible
            // product.
            InstallAllProductsForBinding = true;
            OnPropertyChanged(() => AllProductsUpToDate);
            if (AllProductsUpToDate)
            {
                // When nothing can be installed, the selection and progress pages are skipped and
                // the wizard goes to Summary.
                CurrentPageIndex = WindowStates.Count - 2;
            }
        }

        private void OnProgressPage()
        {
            PrepareForInstallation();
        }

        private void PrepareForInstallation()
        {
            UpdateDiskCost();
        }

        /// <summary>
        /// Computes available space per drive in whole MiB, rounded down, and required space as the
        /// total InstalledSize of selected and dependency products in MiB, rounded up. When the
        /// install folder is on the system drive, the whole requirement is charged to the system
        /// drive. For example, 300 MiB required on C: gives system 300 and selected 0.
        /// </summary>
        private void UpdateDiskCost()
        {
            var systemDriveInfo = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
            // A blank install path falls back to the system drive, which then makes the same-drive
            // branch below apply.
            var selectedDriveInfo = !string.IsNullOrWhiteSpace(ApplicationInstallPath)
                ? new DriveInfo(Path.GetPathRoot(ApplicationInstallPath))
                    : systemDriveInfo;

            AvailableDiskSpaceInSystemDrive = (long)Math.Floor(systemDriveInfo.AvailableFreeSpace / Math.Pow(1024, 2));
            AvailableDiskSpaceInSelectedDrive = (long)Math.Floor(selectedDriveInfo.AvailableFreeSpace / Math.Pow(1024, 2));
            RequiredDiskSpaceInSystemDrive = 0;
            RequiredDiskSpaceInSelectedDrive = (long)Math.Ceiling(ProductListViewModel.Products.Where(p => p.Install || p.DependencyInstall).Sum(p => p.InstalledSize) / Math.Pow(1024, 2));

            if (systemDriveInfo.Name == selectedDriveInfo.Name)
            {
                RequiredDiskSpaceInSystemDrive += RequiredDiskSpaceInSelectedDrive;
                RequiredDiskSpaceInSelectedDrive = 0;
            }
        }

        /// <summary>
        /// The UpdateReplace plan downloads and launches the newer bundle.
        /// IsDownloadingBootstrapperUpdate makes OnProgress close the window and OnApplyComplete
        /// exit.
        /// </summary>
        private void OnUpdate()
        {
            if (!IsRevitRunning())
            {
                IsDownloadingBootstrapperUpdate = true;
                _bootstrapper.Engine.Plan(LaunchAction.UpdateReplace);
            }
            else
            {
                ShowCloseRevitMessage(Resources.CloseRevitToUpdate);
            }
        }

        private void ShowCloseRevitMessage(string message)
        {
            // The message resource is a format string filled with the first product's
            // RevitVersion, so it assumes the product list is not empty.
            MessageBox.Show(string.Format(message, ProductListViewModel.Products[0].RevitVersion), InstallerOrUpdaterTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Looks at processes by the fixed name "Revit". While an update is available and shown on
        /// the update page, any such process counts as running. Otherwise only a process whose main
        /// window title contains the first product's version string counts.
        /// </summary>
        private bool IsRevitRunning()
        {
            var revitRunning = false;
            var ps = Process.GetProcessesByName("Revit");
            foreach (var proc in ps)
            {
                if (BootstrapperUpdate == BootStrapperUpdate.Available && CurrentWizardPageType == WizardPageType.BootStrapperUpdate && ShowUpdatesScreen)
                {
                    revitRunning = true;
                    break;
                }

                if (proc.MainWindowTitle.Contains($"Revit {ProductListViewModel.Products[0].RevitVersion}"))
                {
                    revitRunning = true;
                    break;
                }
            }

            return revitRunning;
        }

        /// <summary>
        /// Enters offline-setup mode. The progress value starts at -1 until the download resets it,
        /// and the wizard then moves to the next page.
        /// </summary>
        private void OnSetupSilentInstall()
        {
            IsSetupSilentInstall = true;
            OverallSilentInstallDownloadProgress = -1;
            OnNext();
        }

        /// <summary>
        /// Writes the event type name and a dump of its public properties to the engine log at
        /// Verbose level. A null argument logs nothing.
        /// </summary>
        private void LogEvent(EventArgs arguments = null)
        {
            if (arguments != null)
            {
                _engine.Log(LogLevel.Verbose, "EVENT: " + arguments.GetType().Name + " (" + GetData(arguments) + ")");
            }
        }

        private void LogMessage(string message)
        {
            _engine.Log(LogLevel.Verbose, message);
        }

        /// <summary>
        /// Reflects over all public properties, producing "Name - value;" for each. For example, an
        /// event with Status 0 and Result None yields "Status - 0;Result - None;".
        /// </summary>
        private static string GetData(object obj)
        {
            var str = new StringBuilder();
            obj.GetType().GetProperties().ToList().ForEach(x => str.Append($"{x.Name} - {x.GetValue(obj)};"));
            return str.ToString();
        }

    }
}
