/*
 * Works out a base web address from the main window's view model each time the page loads, and
 * four click handlers each start a release-notes PDF under that address. An available bootstrapper
 * update with a location wins, and its directory becomes the base; otherwise the bundle download
 * URL is used as given. Each handler appends "/" and a fixed file name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ralnelix.Rc3dSuite.Installer.UI.Utils;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for ReleaseNotesPage.xaml
    /// </summary>
    public partial class ReleaseNotesPage : UserControl
    {
        /// <summary>
        /// Base address for the PDF links; while it is empty, every handler returns without
        /// starting anything.
        /// </summary>
        private string _urlBasePath;

        public ReleaseNotesPage()
        {
            InitializeComponent();

            // The DataContext is read on Loaded, once the page sits in the tree it can inherit
            // that context from.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so that a later Loaded with a missing view model drops the address
            // from an earlier one.
            _urlBasePath = "";
            if (DataContext is not MainWindowViewModel viewModel) return;

            // First check for a bootstrapper update, or for what should be provided in a bundle.
            if (viewModel.BootstrapperUpdate == BootStrapperUpdate.Available && !string.IsNullOrEmpty(viewModel.BootstrapperUpdateLocation))
            {
                // https://stackoverflow.com/questions/11511374/getting-removing-file-path-or-directory-name-using-uri-absolutepath
                var uri = new Uri(viewModel.BootstrapperUpdateLocation, UriKind.Absolute);
                // Returning here leaves the base empty and skips the bundle URL fallback below.
                if (string.IsNullOrEmpty(uri.LocalPath)) return;

                // Keeps the scheme, the host with its port and the directory of the update file. A
                // path /a/b/setup.exe gives the directory \a\b, which becomes /a/b.
                var dir = Path.GetDirectoryName(uri.LocalPath);
                _urlBasePath = $"{uri.Scheme}://{uri.Authority}{dir?.Replace("\\","/")}";
            }
            else if (!string.IsNullOrEmpty(viewModel.DownloadUrlBundle)) 
            {
                // Just use the specified URL.
                _urlBasePath = viewModel.DownloadUrlBundle ?? "";
            }
        }

        private void OnViewRc3dReleaseNotes(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_urlBasePath)) return;
            Process.Start(_urlBasePath + "/RALNELIX RC3D - Release notes.pdf");
            e.Handled = true;
        }

        private void OnViewRebarCad3dReleaseNotes(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_urlBasePath)) return;
            Process.Start(_urlBasePath + "/RALNELIX RebarCAD 3D - Release notes.pdf");
            e.Handled = true;
        }

        private void OnViewExtensionsReleaseNotes(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_urlBasePath)) return;
            Process.Start(_urlBasePath + "/RALNELIX Rebar Extensions - Release notes.pdf");
            e.Handled = true;
        }

        private void OnViewMarkupReleaseNotes(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_urlBasePath)) return;
            Process.Start(_urlBasePath + "/RALNELIX Markup - Release notes.pdf");
            e.Handled = true;
        }
    }
}
