/*
 * Drives a registration dialog where the user enters a product serial split across four text boxes
 * and an optional email or phone contact, then submits them to Reg.Active. Two tabs choose the
 * contact kind. The serial boxes share handlers that filter input, move focus between boxes and
 * spread pasted text across them, and _isPasting keeps the auto-advance handler quiet while a
 * paste fills them. _isEmailTab picks the labels, the validation pattern and the Reg.Active
 * argument used for the contact. _isRegistering blocks a second submit while a request is awaited,
 * and a successful result stores a prefixed serial and closes the window.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using PPAIJRReg;
using MideRia.Properties;
using MideRia.Tools;

namespace MideRia
{
    public partial class AiRegistrationWindow : Window
    {
        /// <summary>
        /// Sub-function tag passed to every Logger.WriteLog call in this window.
        /// </summary>
        private const string LOG_SUB_FUNC = "AiRegistration";

        private static readonly Regex EmailRegex = new Regex(@"^[a-zA-Z0-9._%+\-]+@[a-zA-Z0-9.\-]+\.[a-zA-Z]{2,}$", RegexOptions.Compiled);
        /// <summary>
        /// The lookahead counts digits anywhere in the string and needs 7 to 15 of them; the body
        /// allows only digits, "+", parentheses, hyphens, whitespace and dots. "+886 (2) 1234-5678"
        /// has 12 digits and passes, while "123-45" has 5 and fails.
        /// </summary>
        private static readonly Regex PhoneRegex = new Regex(@"^(?=(?:\D*\d){7,15}\D*$)[+0-9()\-\s.]+$", RegexOptions.Compiled);

        /// <summary>
        /// True while a Reg.Active call is awaited; BtnRegister_Click checks it first.
        /// </summary>
        private bool _isRegistering;
        /// <summary>
        /// Starts true, so the window opens on the email tab; it also selects the regex in
        /// IsContactFormatValid and which Reg.Active argument receives the contact.
        /// </summary>
        private bool _isEmailTab = true;
        /// <summary>
        /// Set only while TbSn_Pasting fills the boxes in code, so TbSn_TextChanged does not jump
        /// focus from box to box during the fill.
        /// </summary>
        private bool _isPasting = false;

        public AiRegistrationWindow()
        {
            InitializeComponent();
        }

        // ---------- Tab 切換 ----------

        private void BtnTabEmail_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the tab that is already active returns here, so the typed contact is not
            // cleared.
            if (_isEmailTab) return;
            _isEmailTab = true;

            BtnTabEmail.Style = (Style)FindResource("TabLeftOn");
            BtnTabPhone.Style = (Style)FindResource("TabRightOff");
            txtContactLabel.Text = Properties.Resources.AiRegEmailLabel;
            txtConfirmContactLabel.Text = Properties.Resources.AiRegConfirmEmail;
            tbContact.Tag = Properties.Resources.AiRegPlaceholder;
            tbConfirmContact.Tag = Properties.Resources.AiRegConfirmPlaceholder;
            txtNote.Text = Properties.Resources.AiRegNote;

            // Both fields are cleared on every switch, so text typed for one contact kind is never
            // checked against the other kind's pattern.
            tbContact.Text = "";
            tbConfirmContact.Text = "";
        }

        private void BtnTabPhone_Click(object sender, RoutedEventArgs e)
        {
            // Same early return as the email tab, so a click on the active tab keeps the fields
            // intact.
            if (!_isEmailTab) return;
            _isEmailTab = false;

            BtnTabPhone.Style = (Style)FindResource("TabRightOn");
            BtnTabEmail.Style = (Style)FindResource("TabLeftOff");
            txtContactLabel.Text = Properties.Resources.AiRegPhoneLabel;
            txtConfirmContactLabel.Text = Properties.Resources.AiRegConfirmPhone;
            tbContact.Tag = Properties.Resources.AiRegPhonePlaceholder;
            tbConfirmContact.Tag = Properties.Resources.AiRegConfirmPhonePlaceholder;
            txtNote.Text = Properties.Resources.AiRegPhoneNote;

            tbContact.Text = "";
            tbConfirmContact.Text = "";
        }

        private void PreventPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Cancels every paste routed to this handler, whatever the content.
            e.CancelCommand();
        }

        private void PreventCopyPaste(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the two paste shortcuts, Ctrl+V and Shift+Insert, are swallowed; other keys,
            // copy shortcuts included, pass through.
            if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Insert && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                e.Handled = true;
            }
        }

        // ---------- 商品序號分隔輸入邏輯 ----------
        private TextBox[] GetSnBoxes()
        {
            // Array order is the serial order. Focus moves and paste chunking both rely on each
            // box's index here.
            return new TextBox[] { tbSn1, tbSn2, tbSn3, tbSn4 };
        }

        private string GetFullSn()
        {
            // Trim only removes whitespace at the ends of the joined text; BtnRegister_Click
            // strips every other non-alphanumeric character.
            return (tbSn1.Text + tbSn2.Text + tbSn3.Text + tbSn4.Text).Trim();
        }

        private void TbSn_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text other than ASCII letters and digits is rejected. Lowercase is allowed
            // here and only uppercased at submit, and pasted text is filtered separately in
            // TbSn_Pasting.
            e.Handled = !Regex.IsMatch(e.Text, "^[a-zA-Z0-9]+$");
        }

        private void TbSn_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isPasting) return;

            var tb = sender as TextBox;
            if (tb == null) return;

            // Once a box reaches its MaxLength, focus moves to the start of the next box; the last
            // box has no successor and keeps focus.
            if (tb.Text.Length >= tb.MaxLength)
            {
                var boxes = GetSnBoxes();
                int index = Array.IndexOf(boxes, tb);
                if (index >= 0 && index < boxes.Length - 1)
                {
                    boxes[index + 1].Focus();
                    boxes[index + 1].CaretIndex = 0;
                }
            }
        }

        private void TbSn_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null) return;

            var boxes = GetSnBoxes();
            int index = Array.IndexOf(boxes, tb);
            if (index < 0) return;

            // Backspace at the very start of a box with nothing selected moves to the end of the
            // previous box. Handled stops the keystroke, so no character is deleted in either box.
            if (e.Key == Key.Back && tb.CaretIndex == 0 && tb.SelectionLength == 0 && index > 0)
            {
                boxes[index - 1].Focus();
                boxes[index - 1].CaretIndex = boxes[index - 1].Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Left && tb.CaretIndex == 0 && tb.SelectionLength == 0 && index > 0)
            {
                // Left arrow at the start of a box likewise steps back to the end of the previous
                // box.
                boxes[index - 1].Focus();
                boxes[index - 1].CaretIndex = boxes[index - 1].Text.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Right && tb.CaretIndex == tb.Text.Length && tb.SelectionLength == 0 && index < boxes.Length - 1)
            {
                // Right arrow at the end of a box steps forward to the start of the next one,
                // except in the last box.
                boxes[index + 1].Focus();
                boxes[index + 1].CaretIndex = 0;
                e.Handled = true;
            }
        }

        private void TbSn_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Clipboard data without Unicode text is refused outright.
            if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
            {
                e.CancelCommand();
                return;
            }

            string pasteData = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            // Separators and symbols are dropped and letters are uppercased, so "abcd-efgh-ij"
            // becomes "ABCDEFGHIJ".
            string cleanData = Regex.Replace(pasteData ?? string.Empty, "[^a-zA-Z0-9]", string.Empty).ToUpperInvariant();

            // The default paste is cancelled before the boxes are filled, so the raw clipboard
            // text never lands in the box that received the paste.
            e.CancelCommand();

            // If nothing usable remains, the boxes are left as they were.
            if (string.IsNullOrEmpty(cleanData)) return;

            _isPasting = true;
            try
            {
                // Filling always starts at the first box, whichever box got the paste, with 4
                // characters per box. "ABCDEFGHIJ" gives "ABCD", "EFGH", "IJ" and an empty fourth
                // box, characters past the 16th are dropped, and boxes beyond the data are
                // emptied.
                var boxes = GetSnBoxes();
                for (int i = 0; i < boxes.Length; i++)
                {
                    int startIdx = i * 4;
                    if (startIdx >= cleanData.Length)
                    {
                        boxes[i].Text = "";
                        continue;
                    }
                    
                    int len = Math.Min(4, cleanData.Length - startIdx);
                    boxes[i].Text = cleanData.Substring(startIdx, len);
                }
            }
            finally
            {
                // Reset in finally, so an exception during the fill cannot leave auto-advance
                // switched off.
                _isPasting = false;
            }

            var updatedBoxes = GetSnBoxes();
            // Focus goes to the end of the last non-empty box; in the example above, that is the
            // third box with the caret at 2.
            for (int i = updatedBoxes.Length - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(updatedBoxes[i].Text))
                {
                    updatedBoxes[i].Focus();
                    updatedBoxes[i].CaretIndex = updatedBoxes[i].Text.Length;
                    break;
                }
            }
        }

        private async void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (_isRegistering)
            {
                // A click that arrives while an earlier request is still being awaited is logged
                // and ignored.
                Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SUB_FUNC, "Ignore duplicated register click while request is in progress.");
                return;
            }

            string sn = Regex.Replace(GetFullSn(), "[^a-zA-Z0-9]", string.Empty);
            sn = sn.ToUpperInvariant();

            // The only serial check before the call is that it is not empty; its length is not
            // enforced here.
            if (sn.Length == 0)
            {
                MessageBox.Show(Properties.Resources.AiRegMsgSnIncomplete, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The trimmed values are compared and sent, while UpdateContactIcons works on the raw
            // text.
            string contact = tbContact.Text.Trim();
            string confirmContact = tbConfirmContact.Text.Trim();

            // The contact is optional, so an empty contact skips the format check.
            if (!string.IsNullOrEmpty(contact))
            {
                if (!IsContactFormatValid(contact))
                {
                    string msg = _isEmailTab
                        ? Properties.Resources.AiRegMsgEmailFormatInvalid
                        : Properties.Resources.AiRegMsgPhoneFormatInvalid;
                    MessageBox.Show(msg, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Filling only the confirmation field still fails here, because "" differs from it.
            // When the two values match, the confirmation needs no separate format check.
            if (!string.IsNullOrEmpty(contact) || !string.IsNullOrEmpty(confirmContact))
            {
                if (contact != confirmContact)
                {
                    string msg = _isEmailTab
                        ? Properties.Resources.AiRegMsgEmailMismatch
                        : Properties.Resources.AiRegMsgPhoneMismatch;
                    MessageBox.Show(msg, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Set before the await, so clicks during the request hit the guard above; finally
            // clears it on every outcome.
            _isRegistering = true;
            try
            {
                // On the email tab the contact goes in the email argument, otherwise in the phone
                // argument, and the unused one is sent as "".
                var result = await Reg.Active(sn, _isEmailTab ? contact : "", _isEmailTab ? "" : contact);

                switch (result.rtn)
                {
                    case Reg.ActiveRtn.SUCCESS:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_NORMAL_LOG, "Registration succeeded.");
                        MessageBox.Show(Properties.Resources.AiRegMsgSuccess, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                        // Runs after the success box is dismissed. The stored serial is the
                        // cleaned, uppercased serial with "JR" prepended, so "ABCD1234" becomes
                        // "JRABCD1234".
                        string serial = "JR" + sn;
                        GlobalEvent.UsbSerial = serial;
                        Utility.SaveSerialToRegistry(serial);

                        ActivationChecker.RecordSuccessfulRegistration();
                        // The window closes only on success; every failure case leaves it open for
                        // another attempt.
                        Close();
                        break;

                    case Reg.ActiveRtn.UNKNOWEXCEPTION:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration unknown exception: " + result.msg);
                        // Shows the message from the result as it is when it has text; otherwise
                        // shows the generic failure text with "UNKNOWN".
                        MessageBox.Show(string.IsNullOrWhiteSpace(result.msg) ? string.Format(Properties.Resources.AiRegMsgFailedWithDetail, "UNKNOWN") : result.msg,
                                        Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    case Reg.ActiveRtn.PC_HAVE_NO_ONLINE_HW:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration failed: no online hardware.");
                        MessageBox.Show(string.Format(Properties.Resources.AiRegMsgFailedWithDetail, "PC_HAVE_NO_ONLINE_HW"), Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    case Reg.ActiveRtn.SERVER_FAIL:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration failed: server fail.");
                        MessageBox.Show(string.Format(Properties.Resources.AiRegMsgFailedWithDetail, "SERVER_FAIL"), Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    case Reg.ActiveRtn.CONNECT_TIMEOUT:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration failed: connect timeout.");
                        MessageBox.Show(Properties.Resources.AiRegMsgConnectTimeout, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    case Reg.ActiveRtn.SN_NOT_VAILDATE:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration failed: serial number invalid.");
                        MessageBox.Show(Properties.Resources.AiRegMsgSnInvalid, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    case Reg.ActiveRtn.SN_HAS_REGISTER_BY_OTHER:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration failed: serial number already registered by other user.");
                        MessageBox.Show(Properties.Resources.AiRegMsgSnRegisteredByOther, Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;

                    default:
                        Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration failed with unknown result code: " + result.rtn.ToString());
                        // Codes not listed above show their enum value in the generic failure
                        // message.
                        MessageBox.Show(string.Format(Properties.Resources.AiRegMsgFailedWithDetail, result.rtn), Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from Reg.Active and also from the success steps above, such
                // as saving the serial. In that case a failure box follows the success box.
                Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Registration request exception: " + ex);
                MessageBox.Show(string.Format(Properties.Resources.AiRegMsgFailedWithDetail, ex.Message), Properties.Resources.AiRegWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                _isRegistering = false;
            }
        }

        private void BtnLater_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TopSection_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, hence the check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        private void Contact_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputes both contact icons on every edit.
            UpdateContactIcons();
        }

        private void SnHelp_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URL to the shell, so its default handler opens it; a
                // failure is only logged.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.WriteLog(LOG_SUB_FUNC, LOG_LEVEL.LL_SERIOUS_ERROR, "Open contact url failed: " + ex);
            }

            // The event is marked handled whether or not opening the link succeeded.
            e.Handled = true;
        }

        private bool IsContactFormatValid(string value)
        {
            // Null or empty counts as invalid; otherwise the result depends on which tab is
            // active.
            if (string.IsNullOrEmpty(value)) return false;
            return _isEmailTab ? EmailRegex.IsMatch(value) : PhoneRegex.IsMatch(value);
        }

        private void UpdateContactIcons()
        {
            // Returns early while any of these icons is still null, which can happen if a
            // TextChanged fires before the named elements are connected.
            if (iconContact == null || iconConfirmContactAlert == null || iconConfirmContactOK == null)
                return;

            string contact = tbContact.Text;
            string confirm = tbConfirmContact.Text;

            bool isContactValid = IsContactFormatValid(contact);
            
            // The contact icon is hidden when the box is empty, shows OK when the format matches
            // and shows the warning icon otherwise.
            if (!string.IsNullOrEmpty(contact))
            {
                if (isContactValid)
                {
                    iconContactOK.Visibility = Visibility.Visible;
                    iconContact.Visibility = Visibility.Collapsed;
                }
                else
                {
                    iconContactOK.Visibility = Visibility.Collapsed;
                    iconContact.Visibility = Visibility.Visible;
                }
            }
            else
            {
                iconContactOK.Visibility = Visibility.Collapsed;
                iconContact.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(confirm))
            {
                bool isConfirmValid = IsContactFormatValid(confirm);
                if (isConfirmValid && contact == confirm)
                {
                    iconConfirmContactOK.Visibility = Visibility.Visible;
                    iconConfirmContactAlert.Visibility = Visibility.Collapsed;
                }
                else
                {
                    iconConfirmContactOK.Visibility = Visibility.Collapsed;
                    iconConfirmContactAlert.Visibility = Visibility.Visible;
                }
            }
            else
            {
                iconConfirmContactOK.Visibility = Visibility.Collapsed;
                iconConfirmContactAlert.Visibility = Visibility.Collapsed;
            }
        }
    }
}
