using System.Windows;
using WixToolset.Mba.Core;

namespace InstallerBootstrapperApplication
{
    /// <summary>
    /// Static extensions class for displaying message boxes.
    /// </summary>
    public static class MessageBoxEx
    {
        #region Public Methods

        /// <summary>
        /// Displays a message box that has a message and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <returns>A MessageBoxExResult value that specifies which message box button is clicked by the user.</returns>
        public static MessageBoxExResult Show(string messageBoxText)
        {
            return ShowCore(null, messageBoxText, string.Empty, MessageBoxExButtons.OK, MessageBoxImage.None, MessageBoxExResult.OK);
        }

        /// <summary>
        /// Displays a message box that has a message, title bar caption, and button, and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="buttons">A MessageBoxExButtons value that specifies which button or buttons to display.</param>
        /// <returns>A MessageBoxExResult value that specifies which message box button is clicked by the user.</returns>
        public static MessageBoxExResult Show(string messageBoxText, MessageBoxExButtons buttons)
        {
            return ShowCore(null, messageBoxText, string.Empty, buttons, MessageBoxImage.None, MessageBoxExResult.None);
        }

        /// <summary>
        /// Displays a message box that has a message and title bar caption; and that returns a result.
        /// </summary>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="messageBoxTitle">A System.String that specifies the title bar caption to display.</param>
        /// <returns>A MessageBoxExResult value that specifies which message box button is clicked by the user.</returns>
        public static MessageBoxExResult Show(string messageBoxText, string messageBoxTitle)
        {
            return ShowCore(null, messageBoxText, messageBoxTitle, MessageBoxExButtons.OK, MessageBoxImage.None, MessageBoxExResult.OK);
        }

        /// <summary>
        /// Displays a message box in front of the specified window.
        /// The message box displays a message, title bar caption, icon, and buttons; and it returns a result.
        /// </summary>
        /// <param name="owner">A System.Windows.Window that represents the owner window of the message box.</param>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="buttons">A MessageBoxExButtons value that specifies which button or buttons to display.</param>
        /// <param name="icon">A System.Windows.MessageBoxImage value that specifies the icon to display.</param>
        /// <returns>A MessageBoxExResult value that specifies which message box button is clicked by the user.</returns>
        public static MessageBoxExResult Show(Window owner, string messageBoxText, string caption, MessageBoxExButtons buttons, MessageBoxImage icon)
        {
            return ShowCore(owner, messageBoxText, caption, buttons, icon, MessageBoxExResult.None);
        }

        /// <summary>
        /// Displays a message box in front of the specified window.
        /// The message box displays a message, title bar caption, icon, and buttons; and it returns a result.
        /// </summary>
        /// <param name="owner">A System.Windows.Window that represents the owner window of the message box.</param>
        /// <param name="messageBoxText">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="buttons">A MessageBoxExButtons value that specifies which button or buttons to display.</param>
        /// <param name="icon">A System.Windows.MessageBoxImage value that specifies the icon to display.</param>
        /// <param name="defaultResult">A MessageBoxExResult value that specifies the default result of the message box.</param>
        /// <returns>A MessageBoxExResult value that specifies which message box button is clicked by the user.</returns>
        public static MessageBoxExResult Show(Window owner, string messageBoxText, string caption, MessageBoxExButtons buttons, MessageBoxImage icon, MessageBoxExResult defaultResult)
        {
            return ShowCore(owner, messageBoxText, caption, buttons, icon, defaultResult);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// With no owner given, the dialog is owned by CustomUI.View. The window is built and shown
        /// on the bootstrapper dispatcher, so this is callable from engine threads. Invoke blocks
        /// until the modal dialog closes, which is why the local result is already set when it is
        /// returned.
        /// </summary>
        private static MessageBoxExResult ShowCore(      Window owner,
                                                    string messageBoxText,
                                                    string caption,
                                                    MessageBoxExButtons buttons,
                                                    MessageBoxImage icon,
                                                    MessageBoxExResult defaultResult)
        {
            if (owner is null)
            {
                owner = CustomUI.View;
            }
            // Starts at the default so that a value is still returned if the dialog never sets
            // one.
            var result = defaultResult;
            void createDialog()
            {
                var dlg = new MessageBoxExWindow(owner,
                                             messageBoxText,
                                             caption,
                                             buttons,
                                             icon,
                                             defaultResult);
                result = dlg.ShowDialogEx();
            }
            CustomUI.BootstrapperDispatcher.Invoke(createDialog);
            return result;
        }

        #endregion
    }

    /// <summary>
    /// The button sets of a message box, numbered as the low bits of an engine error's UIHint.
    /// </summary>
    public enum MessageBoxExButtons
    {
        OK = 0,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel = 5
    }

    /// <summary>
    /// The button a message box was closed with, numbered as the engine's Result.
    /// </summary>
    public enum MessageBoxExResult
    {
        None = 0,
        OK = 1,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No = 7
    }
}
