using System.Windows.Controls;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Summary page after completing installation/update.
    /// </summary>
    public partial class SummaryPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryPage" /> class.
        /// </summary>
        public SummaryPage()
        {
            // This only loads the XAML; the page adds no behaviour in code.
            InitializeComponent();
        }
    }
}
