using System.Windows;
using System.Windows.Controls;
using Ralnelix.Rc3dSuite.Installer.UI.ViewModel;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Region page with the Country Selection
    /// </summary>
    public partial class RegionPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegionPage" /> class.
        /// </summary>
        public RegionPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // An index below 1 covers both no selection (-1) and the placeholder item (0). Either
            // way the combo shows "Select region" and no real region is preselected.
            if (RegionComboBox.SelectedIndex < 1)
            {
                RegionComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Regions the combo box selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
        private void RegionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the page has loaded are ignored, so the view model
            // is not written while the control is being set up.
            if (!IsLoaded)
            {
                return;
            }

            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                var selectedItem = RegionComboBox.SelectedItem as ComboBoxItem;
                // The view model receives the item's x:Name, such as "region_uk", not its
                // displayed text "UK".
                viewModel.RegionSelected = selectedItem.Name;
            }
        }
    }
}
