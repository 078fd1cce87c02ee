/*
 * Fills the license box with the EULA for the view model's region each time the page raises
 * Loaded, using an RTF text resource chosen by the region's name.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for LicensePage.xaml
    /// </summary>
    public partial class LicensePage : UserControl
    {
        public LicensePage()
        {
            InitializeComponent();
            // The data context is read on Loaded, not in the constructor; if it is not a
            // MainWindowViewModel then, nothing is loaded.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LoadEula();
        }

        private void LoadEula()
        {
            var viewModel = DataContext as ViewModel.MainWindowViewModel;
            if (viewModel != null)
            {
                //Check for Region and select EULA page
                string eula = string.Empty;

                // Ordinal comparison on the region name: "region_select_region" and "region_india"
                // get their own EULA, and any other name gets the default one.
                if (string.CompareOrdinal(viewModel.Region.Name, "region_select_region") == 0)
                {
                    eula = UI.Resources.EULA_SelectRegion_rtf;
                }
                else if (string.CompareOrdinal(viewModel.Region.Name, "region_india") == 0)
                {
                    eula = UI.Resources.India_EULA_rft;
                }
                else
                {
                    eula = UI.Resources.EULA_rtf;
                }

                // TextRange.Load needs a stream, so the RTF string is turned into bytes with the
                // system's default ANSI code page.
                using (var eulaStream = new MemoryStream(Encoding.Default.GetBytes(eula)))
                {
                    // The range spans the whole document, so each load replaces whatever text was
                    // shown before.
                    var textRange = new TextRange(LicenseBox.Document.ContentStart, LicenseBox.Document.ContentEnd);
                    textRange.Load(eulaStream, DataFormats.Rtf);
                }
            }
        }
    }
}
