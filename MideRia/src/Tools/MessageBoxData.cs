/*
 * Builds a plain WPF window in code each time ShowMessageBox runs: an optional stock icon from
 * IconUtilities beside the wrapped message, and a right-aligned row of buttons captioned from the
 * properties. Each button stores its answer in a local and closes the window. ShowDialog blocks
 * until the window closes, so the local holds the answer when it returns. No state outlives a
 * call, so one instance can be shown again after its properties change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MideRia.Tools
{
    /// <summary>
    /// A message box whose button captions can be set. ShowMessageBox shows it modally and gives
    /// the button pressed; closing it otherwise gives what MessageBox gives: OK for OK, Cancel
    /// where there is a Cancel button, No for YesNo.
    /// </summary>
    public class MessageBoxData
    {
        public string Message { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public Window Owner { get; set; }
        public MessageBoxButton Buttons { get; set; } = MessageBoxButton.OK;
        public MessageBoxImage Image { get; set; } = MessageBoxImage.None;
        /// <summary>
        /// These caption defaults are read from the resources when the instance is created.
        /// </summary>
        public string OkButtonCaption { get; set; } = Properties.Resources.BtnOK;
        public string CancelButtonCaption { get; set; } = Properties.Resources.BtnCancel;
        public string YesButtonCaption { get; set; } = Properties.Resources.BtnYes;
        public string NoButtonCaption { get; set; } = Properties.Resources.BtnNo;

        public MessageBoxResult ShowMessageBox()
        {
            // Seeded with the close-box answer; only a button click replaces it.
            MessageBoxResult result = Buttons == MessageBoxButton.OK ? MessageBoxResult.OK
                : Buttons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            var window = new Window
            {
                Title = Caption,
                Owner = Owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = Owner == null,
                WindowStartupLocation = Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };
            var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12, 0, 12, 12) };
            void AddButton(string caption, MessageBoxResult value)
            {
                // Only the first button added becomes the default one, answering Enter: Yes for
                // YesNo and YesNoCancel, OK otherwise.
                var button = new Button { Content = caption, MinWidth = 75, Margin = new Thickness(6, 0, 0, 0), IsDefault = buttons.Children.Count == 0 };
                button.Click += (s, e) => { result = value; window.Close(); };
                buttons.Children.Add(button);
            }
            if (Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel)
            {
                AddButton(YesButtonCaption, MessageBoxResult.Yes);
                AddButton(NoButtonCaption, MessageBoxResult.No);
            }
            else
                AddButton(OkButtonCaption, MessageBoxResult.OK);
            // Cancel always goes last, so YesNoCancel gives Yes, No, Cancel and OKCancel gives OK,
            // Cancel.
            if (Buttons == MessageBoxButton.OKCancel || Buttons == MessageBoxButton.YesNoCancel)
                AddButton(CancelButtonCaption, MessageBoxResult.Cancel);

            var top = new DockPanel();
            ImageSource icon = IconUtilities.GetIcon(Image);
            // The DockPanel docks the icon at the left and lets the last child, the text, fill the
            // rest; MaxWidth 420 makes long messages wrap instead of widening the window.
            if (icon != null)
                top.Children.Add(new System.Windows.Controls.Image { Source = icon, Width = 32, Height = 32, Margin = new Thickness(12, 12, 0, 12), VerticalAlignment = VerticalAlignment.Top });
            top.Children.Add(new TextBlock { Text = Message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420, Margin = new Thickness(12), VerticalAlignment = VerticalAlignment.Center });
            var root = new StackPanel();
            root.Children.Add(top);
            root.Children.Add(buttons);
            window.Content = root;
            window.ShowDialog();
            return result;
        }
    }
}
