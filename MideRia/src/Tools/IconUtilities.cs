/*
 * Maps a message-box image kind to the matching Windows stock icon as a WPF ImageSource.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MideRia.Tools
{
    internal static class IconUtilities
    {
        /// <summary>
        /// The system icon a message box shows for <paramref name="image"/>; null for None.
        /// </summary>
        public static ImageSource GetIcon(MessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case MessageBoxImage.Error: icon = SystemIcons.Error; break;
                case MessageBoxImage.Question: icon = SystemIcons.Question; break;
                case MessageBoxImage.Warning: icon = SystemIcons.Warning; break;
                case MessageBoxImage.Information: icon = SystemIcons.Information; break;
                // None and any value outside the four cases give no icon; Hand, Stop, Exclamation
                // and Asterisk share values with the listed cases, so they match too.
                default: return null;
            }
            // Int32Rect.Empty takes the whole icon.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
