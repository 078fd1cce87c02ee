/*
 * A Back, Next and Cancel navigation bar whose dependency properties set the visibility, command
 * and caption of three buttons named in the XAML part. Each property has a static change callback
 * that casts the sender to this control and writes the new value straight onto BackButton,
 * NextButton or CloseButton, with the Cancel properties driving CloseButton. The callbacks run
 * only when a value changes, so while a property keeps its default, its button shows whatever the
 * XAML gives it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralnelix.Rc3dSuite.Installer.UI.View
{
    /// <summary>
    /// Interaction logic for WizardNavigationControl.xaml
    /// </summary>
    public partial class WizardNavigationControl
    {
        /// <summary>
        /// The three Show properties start at true and bind two-way by default, so a binding that
        /// names no mode also writes back to its source.
        /// </summary>
        public static readonly DependencyProperty ShowNextButtonProperty = DependencyProperty.Register("ShowNextButton", typeof(bool), typeof(WizardNavigationControl),
                                                             new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNextButtonVisibilityChanged));

        public static readonly DependencyProperty ShowCancelButtonProperty = DependencyProperty.Register("ShowCancelButton", typeof(bool), typeof(WizardNavigationControl),
                                                             new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCancelButtonVisibilityChanged));

        public static readonly DependencyProperty ShowBackButtonProperty = DependencyProperty.Register("ShowBackButton", typeof(bool), typeof(WizardNavigationControl),
                                                             new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBackButtonVisibilityChanged));

        /// <summary>
        /// Command properties start at null and bind one-way by default; a null command leaves the
        /// button with nothing to invoke.
        /// </summary>
        public static readonly DependencyProperty BackButtonCommandProperty = DependencyProperty.Register("BackButtonCommand", typeof(ICommand), typeof(WizardNavigationControl),
                                                            new FrameworkPropertyMetadata(null, OnBackCommandChanged));

        public static readonly DependencyProperty NextButtonCommandProperty = DependencyProperty.Register("NextButtonCommand", typeof(ICommand), typeof(WizardNavigationControl),
                                                            new FrameworkPropertyMetadata(null, OnNextCommandChanged));

        /// <summary>
        /// The callback is named for Close but sets CloseButton's command, like the other Cancel
        /// properties.
        /// </summary>
        public static readonly DependencyProperty CancelButtonCommandProperty = DependencyProperty.Register("CancelButtonCommand", typeof(ICommand), typeof(WizardNavigationControl),
                                                            new FrameworkPropertyMetadata(null, OnCloseCommandChanged));

        /// <summary>
        /// "Next" and "Cancel" are what the getters report before any set; the buttons' own
        /// captions come from the XAML until a different value arrives.
        /// </summary>
        public static readonly DependencyProperty NextButtonTextProperty = DependencyProperty.Register("NextButtonText", typeof(string), typeof(WizardNavigationControl),
            new FrameworkPropertyMetadata("Next", OnNextButtonTextChanged));

        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText", typeof(string), typeof(WizardNavigationControl),
            new FrameworkPropertyMetadata("Cancel", OnCancelButtonTextChanged));

        public WizardNavigationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and styles set values without calling these wrappers, so syncing to the buttons
        /// lives in the callbacks and not in the setters.
        /// </summary>
        public string NextButtonText
        {
            get => (string)GetValue(NextButtonTextProperty);
            set => SetValue(NextButtonTextProperty, value);
        }

        public string CancelButtonText
        {
            get => (string)GetValue(CancelButtonTextProperty);
            set => SetValue(CancelButtonTextProperty, value);
        }

        public ICommand BackButtonCommand
        {
            get => (ICommand)GetValue(BackButtonCommandProperty); 
            set => SetValue(BackButtonCommandProperty, value); 
        }

        public bool ShowBackButton
        {
            get => (bool)GetValue(ShowBackButtonProperty);
            set => SetValue(ShowBackButtonProperty, value);
        }

        public bool ShowNextButton
        {
            get => (bool) GetValue(ShowNextButtonProperty);
            set => SetValue(ShowNextButtonProperty, value);
        }

        public ICommand NextButtonCommand
        {
            get => (ICommand)GetValue(NextButtonCommandProperty);
            set => SetValue(NextButtonCommandProperty, value);
        }

        public bool ShowCancelButton
        {
            get => (bool)GetValue(ShowCancelButtonProperty);
            set => SetValue(ShowCancelButtonProperty, value);
        }

        public ICommand CancelButtonCommand
        {
            get => (ICommand)GetValue(CancelButtonCommandProperty);
            set => SetValue(CancelButtonCommandProperty, value);
        }

        /// <summary>
        /// Collapsed, not Hidden, so a hidden button gives up its layout space and the remaining
        /// buttons can move. Unboxing e.NewValue as bool holds because the property is registered
        /// with type bool.
        /// </summary>
        private static void OnBackButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((WizardNavigationControl)d).BackButton.Visibility = Visibility.Visible;
            }
            else
            {
                ((WizardNavigationControl)d).BackButton.Visibility = Visibility.Collapsed;
            }
        }

        private static void OnNextButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((WizardNavigationControl)d).NextButton.Visibility = Visibility.Visible;
            }
            else
            {
                ((WizardNavigationControl)d).NextButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Targets CloseButton; setting ShowCancelButton to false collapses it.
        /// </summary>
        private static void OnCancelButtonVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                ((WizardNavigationControl)d).CloseButton.Visibility = Visibility.Visible;
            }
            else
            {
                ((WizardNavigationControl)d).CloseButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passing null clears the button's command.
        /// </summary>
        private static void OnBackCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardNavigationControl)d).BackButton.Command = (ICommand)e.NewValue;
        }

        private static void OnNextCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardNavigationControl)d).NextButton.Command = (ICommand)e.NewValue;
        }

        private static void OnCloseCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardNavigationControl)d).CloseButton.Command = (ICommand)e.NewValue;
        }

        /// <summary>
        /// A null caption leaves the button blank, since Content takes the value as it is.
        /// </summary>
        private static void OnNextButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardNavigationControl)d).NextButton.Content = (string)e.NewValue;
        }

        /// <summary>
        /// Writes to CloseButton, the button that the Cancel properties control.
        /// </summary>
        private static void OnCancelButtonTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardNavigationControl)d).CloseButton.Content = (string)e.NewValue;
        }
    }
}
