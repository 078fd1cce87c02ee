using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// The Water Mark Text Box
    /// </summary>
    public partial class WaterMarkTextBox
    {
        /// <summary>
        /// The input text property
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(WaterMarkTextBox), new FrameworkPropertyMetadata("N/A", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        /// <summary>
        /// The place holder text property
        /// </summary>
        public static readonly DependencyProperty PlaceHolderTextProperty = DependencyProperty.Register(
            nameof(PlaceHolderText), typeof(string), typeof(WaterMarkTextBox), new FrameworkPropertyMetadata("N/A", OnPlaceHolderTextChanged));

        /// <summary>
        /// The mask property
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            nameof(Mask), typeof(string), typeof(WaterMarkTextBox), new FrameworkPropertyMetadata("N/A", OnMaskChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="WaterMarkTextBox" /> class.
        /// </summary>
        public WaterMarkTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Gets or sets the place holder.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string PlaceHolderText
        {
            get => (string)GetValue(PlaceHolderTextProperty);
            set => SetValue(PlaceHolderTextProperty, value);
        }

        /// <summary>
        /// Gets or sets the mask pattern such as (0\.0\.0).
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Mask
        {
            get => (string)GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        /// <summary>
        /// Called when [input text changed].
        /// </summary>
        /// <param name="d">The instance, .</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WaterMarkTextBox)d).InputBox.Text = (string)e.NewValue;
            ((WaterMarkTextBox)d).ValidateVisibility();
        }

        /// <summary>
        /// Called when [place holder text changed].
        /// </summary>
        /// <param name="d">The instance.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnPlaceHolderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WaterMarkTextBox)d).PlaceHolderBlock.Text = (string)e.NewValue;
        }

        /// <summary>
        /// Called when [mask changed].
        /// </summary>
        /// <param name="d">The instance.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The mask is a regular expression, e.g. (0\.0\.0).
            var mask = (string)e.NewValue;
            var textEdit = ((WaterMarkTextBox)d).InputBox;
            // A null, empty or whitespace mask turns masking off and lets focus leave the editor
            // with any value.
            if (string.IsNullOrWhiteSpace(mask))
            {
                textEdit.MaskType = MaskType.None;
                textEdit.Mask = string.Empty;
                textEdit.InvalidValueBehavior = InvalidValueBehavior.AllowLeaveEditor;
                return;
            }

            // With a mask set, WaitForValidValue keeps focus in the editor until the input matches
            // the pattern.
            textEdit.MaskType = MaskType.RegEx;
            textEdit.Mask = mask;
            textEdit.InvalidValueBehavior = InvalidValueBehavior.WaitForValidValue;
        }

        /// <summary>
        /// Called when [focus changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OnChangeDetected(object sender, RoutedEventArgs e)
        {
            // Gaining or losing focus moves the placeholder between its watermark and label
            // positions.
            ValidateVisibility();
        }

        /// <summary>
        /// Called when [ui text changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EditValueChangedEventArgs" /> instance containing the event data.</param>
        private void OnUiTextChanged(object sender, EditValueChangedEventArgs e)
        {
            // Setting Text runs OnTextChanged. That writes the same text back into InputBox and
            // updates the placeholder.
            Text = InputBox.Text;
        }

        /// <summary>
        /// Validates the visibility.
        /// </summary>
        private void ValidateVisibility()
        {
            // The placeholder acts as a large watermark only while Text is empty and the editor
            // has no keyboard focus. The default Text "N/A" is not empty, so the placeholder
            // starts in its small top position until Text is cleared.
            if (string.IsNullOrEmpty(Text) && !InputBox.IsKeyboardFocusWithin)
            {
                PlaceHolderBlock.VerticalAlignment = VerticalAlignment.Bottom;
                PlaceHolderBlock.FontSize = 16;
                // The I-beam cursor signals that clicking the watermark starts text entry. The
                // click handler below forwards focus to the editor.
                PlaceHolderBlock.Cursor = Cursors.IBeam;
                return;
            }

            PlaceHolderBlock.VerticalAlignment = VerticalAlignment.Top;
            PlaceHolderBlock.FontSize = 12;
            PlaceHolderBlock.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Handles the OnMouseLeftButtonDown event of the PlaceHolderBlock control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void PlaceHolderBlock_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The placeholder is declared after the editor in the same Grid, so it sits on top and
            // receives the click. Focus is handed to the editor here.
            InputBox.Focus();
        }
    }
}
