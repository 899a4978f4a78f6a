/*
 * A window whose Window_Loaded runs the job the app's mode flags ask for through ZipJob and then
 * closes. If neither flag is set, it stays open so the user can import a chosen backup or close
 * it.
 */
using System;
using System.Windows;

namespace PPConvert
{
    /// <summary>
    /// Backs up every user's data (-BackUp), restores the current user's backup (-Restore), or
    /// else lets the user pick a backup file to import.
    /// </summary>
    public partial class SelectedZipWindow : Window
    {
        App m_App = (App)Application.Current;

        public SelectedZipWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConvertPath convert = m_App.m_AppConvert;
            try
            {
                if (m_App.m_IsBackupMode)
                {
                    // m_nMultiTargetCount bounds both m_strMultiUsereName and m_strMultiBackPath,
                    // which are indexed in step, one entry per user.
                    for (int i = 0; i < convert.m_nMultiTargetCount; i++)
                    {
                        m_App.m_cDebug.WriteLine("Backup " + convert.m_strMultiUsereName[i] + ": " + convert.m_strMultiBackPath[i]);
                    }
                    // The backup runs after every user is logged, so the log lists all intended
                    // backup paths even if zipping fails partway.
                    ZipJob.Backup(convert);
                }
                // Both flags may be set. Then backup runs first and restore second, and because
                // both share one try, a backup failure also skips the restore.
                if (m_App.m_IsRestoreMode)
                {
                    m_App.m_cDebug.WriteLine("Restore " + convert.m_strRestorePath);
                    ZipJob.Restore(convert, convert.m_strRestorePath);
                }
            }
            catch (Exception err)
            {
                // Errors are only written to the debug log, and the window still closes below in
                // backup or restore mode.
                m_App.m_cDebug.WriteLine(err.Message);
            }

            if (m_App.m_IsBackupMode || m_App.m_IsRestoreMode)
            {
                Close();
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // The first filter entry is the default, so the dialog opens showing only .pdat
            // backups.
            dialog.Filter = "Backup files (*.pdat)|*.pdat|All files (*.*)|*.*";
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as no choice.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Import always restores through m_AppConvert, never through m_AppGBConvert.
                ZipJob.Restore(m_App.m_AppConvert, dialog.FileName);
                MessageText.Text = "The backup was imported.";
            }
            catch (Exception err)
            {
                m_App.m_cDebug.WriteLine(err.Message);
                // The user sees only this fixed text, and the exception's message goes to the
                // debug log.
                MessageText.Text = "The backup could not be imported.";
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
