using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MideRia
{
    /// <summary>
    /// Shows the partial dictation text at the bottom of the screen while the user speaks. It never
    /// takes the focus, so the text keeps going to the window the user works in.
    /// </summary>
    public partial class SubtitleWindow : Window
    {
        private bool isHiding;

        /// <param name="owner">Handle of the owner window, or IntPtr.Zero for none.</param>
        public SubtitleWindow(IntPtr owner)
        {
            InitializeComponent();
            if (owner != IntPtr.Zero)
                new WindowInteropHelper(this).Owner = owner;
        }

        public void SetText(string text)
        {
            // New text stops a running fade, so a window hidden a moment ago shows again.
            isHiding = false;
            BeginAnimation(OpacityProperty, null);
            Opacity = 1;
            tbSubtitle.Text = text;
        }

        public string GetText()
        {
            return tbSubtitle.Text;
        }

        public void HideWithAnimation()
        {
            if (!IsVisible) return;
            isHiding = true;
            var fade = new DoubleAnimation(0, TimeSpan.FromMilliseconds(300));
            fade.Completed += (s, e) =>
            {
                if (!isHiding) return;
                Hide();
                BeginAnimation(OpacityProperty, null);
                Opacity = 1;
            };
            BeginAnimation(OpacityProperty, fade);
        }

        private void SubtitleWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Centred above the bottom of the work area, whatever the text's length.
            var area = SystemParameters.WorkArea;
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Bottom - ActualHeight - 40;
        }
    }
}
