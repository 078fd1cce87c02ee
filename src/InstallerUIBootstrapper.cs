/*
 * Hosts the WiX Burn bootstrapper's WPF user interface: Run reads command-line flags into engine
 * variables, builds the main window and its view model, and checks for a second installer instance
 * or running applications before it starts detection and runs the UI thread's message loop. A
 * named mutex taken during the instance check is kept in a field until QuitEngine releases it. The
 * public helpers queue their work onto the main window's dispatcher with BeginInvoke and return at
 * once, so they can be called from threads other than the UI thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using Ralnelix.Rc3dSuite.Installer.UI.View;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

[assembly: BootstrapperApplication(typeof(Ralnelix.Rc3dSuite.Installer.UI.InstallerUiBootstrapper))]

namespace Ralnelix.Rc3dSuite.Installer.UI
{
    /// <summary>
    /// Wix UI Bootstrapper (WPF UI)
    /// </summary>
    public class InstallerUiBootstrapper : BootstrapperApplication
    {
        /// <summary>
        /// Id of the mutex used only by installer. Should be unique among all RALNELIX installers.
        /// </summary>
        private const string InstallerMutexId = "RALNELIX RC3D Installer 9FAD6B06-531E-4A3A-8B40-01FFEDD532D6";
        /// <summary>
        /// Held from CheckInstallerRunningAlready until QuitEngine closes it; stays null when the
        /// instance check returns early.
        /// </summary>
        private Mutex _mutex;
        private string _installerOrUpdaterTitle;
        internal MainWindow MainWindow { get; set; }
        internal IntPtr MainWindowHandle { get; private set; }

        /// <summary>
        /// WixBundleName is a variable that Burn provides for every bundle.
        /// </summary>
        public string BundleName => Engine.StringVariables["WixBundleName"];

        protected override void Run()
        {
            try
            {
                // preprocess args
                var args = Environment.GetCommandLineArgs();
                Engine.NumericVariables["BootstrapperUpgrade"] = args.Any(arg => new Regex("^-burn.related.upgrade$", RegexOptions.IgnoreCase).IsMatch(arg)) ? 1 : 0;
                if (Command.Action == LaunchAction.Install)
                {
                    Engine.NumericVariables["CheckUpdates"] = args.Any(arg => new Regex("^CheckUpdates=1$", RegexOptions.IgnoreCase).IsMatch(arg)) ? 1 : 0;
                    // Zero when -burn.related.update is on the command line, otherwise a copy of
                    // CheckUpdates; for example, "CheckUpdates=1" alone gives 1, and adding
                    // -burn.related.update gives 0.
                    Engine.NumericVariables["ShowUpdatesScreen"] = args.Any(arg => new Regex("^-burn.related.update$", RegexOptions.IgnoreCase).IsMatch(arg)) ? 0 : Engine.NumericVariables["CheckUpdates"];
                }
                // The updater title is used only for an Install launched with CheckUpdates=1;
                // because of short-circuiting, CheckUpdates is not read for other actions.
                _installerOrUpdaterTitle = Command.Action == LaunchAction.Install && Engine.NumericVariables["CheckUpdates"] == 1 ? Resources.UpdaterTitle : Resources.InstallerTitle;

                Engine.Log(LogLevel.Verbose, "Creating UI");
                var viewModel = new MainWindowViewModel(this);

                MainWindow = new MainWindow { DataContext = viewModel };
                // EnsureHandle creates the Win32 handle without showing the window, so a handle
                // exists even for silent or passive runs.
                MainWindowHandle = new WindowInteropHelper(MainWindow).EnsureHandle();

                // && binds tighter than ||, so the instance check always runs first, and the
                // running-applications check runs only when it passes and the action is Uninstall
                // or the display is not Full.
                if (CheckInstallerRunningAlready() || (Command.Action == LaunchAction.Uninstall || Command.Display != Display.Full) && viewModel.CheckApplicationsRunning())
                {
                    Exit();
                    return;
                }

                // Detection starts only after both checks pass.
                Engine.Detect();

                if (Command.Display == Display.Full || Command.Display == Display.Passive)
                    MainWindow.Show();

                // Blocks until this thread's dispatcher is shut down; only then does Run return.
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown, so Run simply returns.
                Engine.Log(LogLevel.Error, ex.ToString());
            }
        }

        private bool CheckInstallerRunningAlready()
        {
            // No mutex is taken for non-Full displays, or for an install launched with
            // CheckUpdates=1 and -burn.related.update (ShowUpdatesScreen 0).
            if (Command.Display != Display.Full || (Command.Action == LaunchAction.Install && Engine.NumericVariables["CheckUpdates"] == 1 && Engine.NumericVariables["ShowUpdatesScreen"] == 0))
                return false;

            bool isNew;
            // Requests initial ownership; isNew is false when another process already created a
            // mutex with this name.
            _mutex = new Mutex(true, InstallerMutexId, out isNew);

            var installerProcessNames = new string[] { "Installer", "CDInster" };
            var installerProcessRunning = installerProcessNames.Any(installerProcessName => Process.GetProcessesByName(installerProcessName).Any());

            // Both a newly created mutex and no process with either name are needed to continue.
            if (isNew && !installerProcessRunning)
                return false;

            Engine.Log(LogLevel.Error, Resources.InstallerRunningAlreadyMessage);
            MessageBox.Show(Resources.InstallerRunningAlreadyMessage, _installerOrUpdaterTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            return true;
        }

        public void Alert(string message)
        {
            // BeginInvoke queues the message box on the UI thread and returns without waiting for
            // it.
            MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(message, MainWindowViewModel.InstallerOrUpdaterTitle);
            }));
        }
        public void ShowErrorAndClose(string message)
        {
            // The message box is modal, so the window closes and the engine quits only after the
            // user dismisses it.
            MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(message, MainWindowViewModel.InstallerOrUpdaterTitle);
                MainWindow.Close();
                QuitEngine();
            }));
        }

        public void Exit()
        {
            // When MainWindow is still null no close is queued, yet QuitEngine still runs at once,
            // before any queued close.
            MainWindow?.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.Close();
            }));
            QuitEngine();
        }

        /// <summary>
        /// Closes the window only; the engine is not told to quit and the mutex is not released.
        /// </summary>
        public void CloseWindow()
        {
            MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.Close();
            }));
        }

        public void ExecuteOnDispatcher(Action body)
        {
            MainWindow.Dispatcher.BeginInvoke(body);
        }

        private void QuitEngine()
        {
            // Releasing the mutex before Engine.Quit lets a new installer instance pass the check.
            if (_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
            Engine.Quit(0);
            Engine.Log(LogLevel.Verbose, "Exiting UI.");
        }
    }
}
