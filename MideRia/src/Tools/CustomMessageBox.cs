/*
 * Shows message boxes through static Show methods shaped like the WPF MessageBox.Show overloads,
 * but every call goes through a MessageBoxData object instead. Each overload sets only the
 * properties its parameters cover: message, caption, owner, button set, icon, or custom button
 * captions. Everything else stays at whatever MessageBoxData starts with. The overload returns the
 * MessageBoxResult that ShowMessageBox gives back. No state is kept between calls, because each
 * call builds a fresh MessageBoxData, so the overloads can be called in any order. The ShowOK,
 * ShowOKCancel, ShowYesNo and ShowYesNoCancel families fix the button set themselves and only let
 * the caller relabel those buttons.
 */
using System.Windows;

namespace MideRia.Tools
{
    public static class CustomMessageBox
    {
        /// <summary>
        /// Only Message is set; caption, owner, buttons and icon keep the values MessageBoxData
        /// holds when they are not assigned.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            var messageBox = new MessageBoxData
            {
                Message = messageBoxText,
            };
            // The result is whatever ShowMessageBox returns; no overload in this class maps or
            // changes it.
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Message plus caption; no owner is assigned, and buttons and icon stay unset.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            var messageBox = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Same as the single-message form but with Owner set to the given window; a null owner is
        /// passed through unchanged.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            var messageBox = new MessageBoxData
            {
                Message = messageBoxText,
                Owner = owner,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Owner, message and caption are set; the button set and icon stay at MessageBoxData's
        /// starting values.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            var messageBox = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Owner = owner,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// The caller picks the standard button set, but no button caption is overridden and Image
        /// is left unset.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption,
                                            MessageBoxButton button)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button
            };
            return messageBox.ShowMessageBox();
        }


        /// <summary>
        /// Adds an icon to the previous overload; still no owner is assigned.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption,
                                            MessageBoxButton button,
                                            MessageBoxImage icon)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button,
                Image = icon,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// The fullest standard-style overload: every property except the four custom button
        /// captions is set.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText,
                                            string caption,
                                            MessageBoxButton button,
                                            MessageBoxImage icon)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button,
                Image = icon,
                Owner = owner,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Forces MessageBoxButton.OK and puts okButtonText into OkButtonCaption; for example,
        /// passing "Got it" stores that text as the OK caption.
        /// </summary>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption,
                                              string okButtonText)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OK,
                OkButtonCaption = okButtonText,
            };
            return messageBox.ShowMessageBox();
        }


        /// <summary>
        /// Same as the previous ShowOK, with an icon added.
        /// </summary>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption,
                                              string okButtonText,
                                              MessageBoxImage icon)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OK,
                Image = icon,
                OkButtonCaption = okButtonText,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Forces OKCancel and takes both captions from the caller; the Yes and No captions are
        /// left unset because they do not belong to this button set.
        /// </summary>
        public static MessageBoxResult ShowOKCancel(string messageBoxText,
                                                    string caption,
                                                    string okButtonText,
                                                    string cancelButtonText)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OKCancel,
                OkButtonCaption = okButtonText,
                CancelButtonCaption = cancelButtonText,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Same as the previous ShowOKCancel, with an icon added.
        /// </summary>
        public static MessageBoxResult ShowOKCancel(string messageBoxText,
                                                    string caption,
                                                    string okButtonText,
                                                    string cancelButtonText,
                                                    MessageBoxImage icon)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OKCancel,
                Image = icon,
                OkButtonCaption = okButtonText,
                CancelButtonCaption = cancelButtonText,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Forces YesNo and sets only the Yes and No captions; OK and Cancel captions stay unset.
        /// </summary>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption,
                                                 string yesButtonText,
                                                 string noButtonText)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNo,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText,
            };
            return messageBox.ShowMessageBox();
        }


        /// <summary>
        /// Same as the previous ShowYesNo, with an icon added.
        /// </summary>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption,
                                                 string yesButtonText,
                                                 string noButtonText,
                                                 MessageBoxImage icon)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNo,
                Image = icon,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText,
            };
            return messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Forces YesNoCancel and is the only family that sets three custom captions at once.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText,
                                                       string caption,
                                                       string yesButtonText,
                                                       string noButtonText,
                                                       string cancelButtonText)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNoCancel,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText,
                CancelButtonCaption = cancelButtonText,
            };
            return messageBox.ShowMessageBox();
        }
        /// <summary>
        /// Same as the previous ShowYesNoCancel, with an icon added.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText,
                                                       string caption,
                                                       string yesButtonText,
                                                       string noButtonText,
                                                       string cancelButtonText,
                                                       MessageBoxImage icon)
        {
            var messageBox = new MessageBoxData()
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNoCancel,
                Image = icon,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText,
                CancelButtonCaption = cancelButtonText,
            };
            return messageBox.ShowMessageBox();
        }
    }
}
