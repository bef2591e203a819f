/*
 * Builds a modal message box whose three buttons are labelled and mapped to MessageBoxExResult
 * values from the requested button set, then returns the value of the button clicked. The
 * constructor sets the owner, the optional title-bar icon, the button labels and the starting
 * result. Each button handler stores its mapped value and closes the window, and ShowDialogEx
 * blocks in ShowDialog and then reads that stored value. The result lives in a field that hides
 * Window.DialogResult, so the bool from WPF's ShowDialog plays no part. MessageBoxEx creates this
 * window on the bootstrapper dispatcher.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Interaction logic for MessageBoxExWindow.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix", MessageId = "I", Justification = "'I' denotes implementation of Custom MBA mode.")]
    public partial class MessageBoxExWindow : Window
    {
        #region Public Methods

        /// <summary>
        /// All button values and DialogResult stay at None, so closing this window in any way
        /// yields MessageBoxExResult.None.
        /// </summary>
        public MessageBoxExWindow()
        {
            InitializeComponent();
        }

        public MessageBoxExWindow(Window owner,
                                    string messageBoxText,
                                    string caption,
                                    MessageBoxExButtons buttons,
                                    MessageBoxImage icon,
                                    MessageBoxExResult defaultResult)
        {
            InitializeComponent();
            // A null owner leaves Owner unset, so the window is not tied to a parent window.
            if (owner is not null)
            {
                Owner = owner;
            }

            // Only the four named images set an icon; None leaves the window icon untouched. WPF
            // gives Error and Stop the same value as Hand, Warning the same as Exclamation, and
            // Information the same as Asterisk, so those names reach these cases too.
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    // The system icon handle is converted to a WPF BitmapSource, and
                    // Int32Rect.Empty takes the whole image.
                    Icon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Hand.Handle,
                                                               Int32Rect.Empty,
                                                               BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Question:
                    Icon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Question.Handle,
                                                               Int32Rect.Empty,
                                                               BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Exclamation:
                    Icon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Exclamation.Handle,
                                                               Int32Rect.Empty,
                                                               BitmapSizeOptions.FromEmptyOptions());
                    break;
                case MessageBoxImage.Asterisk:
                    Icon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Asterisk.Handle,
                                                               Int32Rect.Empty,
                                                               BitmapSizeOptions.FromEmptyOptions());
                    break;
            }

            // button3 is shown in every set and carries the last or only choice, while button1 is
            // used only by the three-button sets. Visibility.Hidden keeps a hidden button's layout
            // space, so the visible buttons keep their positions.
            switch (buttons)
            {
                case MessageBoxExButtons.OK:
                    button1.Visibility = Visibility.Hidden;
                    button2.Visibility = Visibility.Hidden;
                    button3.Content = "OK";
                    m_Button3Value = MessageBoxExResult.OK;
                    break;
                case MessageBoxExButtons.OKCancel:
                    button1.Visibility = Visibility.Hidden;
                    button2.Content = "OK";
                    m_Button2Value = MessageBoxExResult.OK;
                    button3.Content = "Cancel";
                    m_Button3Value = MessageBoxExResult.Cancel;
                    break;
                case MessageBoxExButtons.AbortRetryIgnore:
                    button1.Content = "Abort";
                    m_Button1Value = MessageBoxExResult.Abort;
                    button2.Content = "Retry";
                    m_Button2Value = MessageBoxExResult.Retry;
                    button3.Content = "Ignore";
                    m_Button3Value = MessageBoxExResult.Ignore;
                    break;
                case MessageBoxExButtons.YesNoCancel:
                    button1.Content = "Yes";
                    m_Button1Value = MessageBoxExResult.Yes;
                    button2.Content = "No";
                    m_Button2Value = MessageBoxExResult.No;
                    button3.Content = "Cancel";
                    m_Button3Value = MessageBoxExResult.Cancel;
                    break;
                case MessageBoxExButtons.YesNo:
                    button1.Visibility = Visibility.Hidden;
                    button2.Content = "Yes";
                    m_Button2Value = MessageBoxExResult.Yes;
                    button3.Content = "No";
                    m_Button3Value = MessageBoxExResult.No;
                    break;
                case MessageBoxExButtons.RetryCancel:
                    button1.Visibility = Visibility.Hidden;
                    button2.Content = "Retry";
                    m_Button2Value = MessageBoxExResult.Retry;
                    button3.Content = "Cancel";
                    m_Button3Value = MessageBoxExResult.Cancel;
                    break;
                // Any value outside the enum, for example (MessageBoxExButtons)9, falls back to a
                // single OK button.
                default:
                    button1.Visibility = Visibility.Hidden;
                    button2.Visibility = Visibility.Hidden;
                    button3.Content = "OK";
                    m_Button3Value = MessageBoxExResult.OK;
                    break;
            }

            // The default result is what ShowDialogEx returns when the window is closed without a
            // button, such as through the title-bar close box.
            DialogResult = defaultResult;
            Title = caption;
            messageText.Text = messageBoxText;
        }

        private void OnButton1(object sender, RoutedEventArgs e)
        {
            // Assigning the hiding field does not end the dialog the way Window.DialogResult
            // would, so Close is needed for ShowDialog to return.
            DialogResult = m_Button1Value;
            Close();
        }

        private void OnButton2(object sender, RoutedEventArgs e)
        {
            DialogResult = m_Button2Value;
            Close();
        }

        private void OnButton3(object sender, RoutedEventArgs e)
        {
            DialogResult = m_Button3Value;
            Close();
        }

        public MessageBoxExResult ShowDialogEx()
        {
            // The bool from ShowDialog is discarded because the base DialogResult is never set and
            // would not reflect the button clicked.
            _ = ShowDialog();
            return DialogResult;
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// A plain field hides Window.DialogResult, so code reading DialogResult through a
        /// Window-typed reference sees the base bool? instead of this value.
        /// </summary>
        protected new MessageBoxExResult DialogResult;

        #endregion

        #region Private Members

        /// <summary>
        /// These values are filled by the constructor; a button not given one keeps None.
        /// </summary>
        private MessageBoxExResult m_Button1Value;
        private MessageBoxExResult m_Button2Value;
        private MessageBoxExResult m_Button3Value;

        #endregion
    }
}
