/*
 * A dialog that asks whether to carry the older version's data over. Both of the app's ConvertPath
 * objects, m_AppConvert and m_AppGBConvert, are checked with Check7xExist. On Yes, each one that
 * finds data has it converted from its g_st7xConvet into its g_stTarget through LoadDll.
 */
using System;
using System.Windows;

namespace PPConvert
{
    /// <summary>
    /// Asks whether to convert the older version's data; closes at once when neither ConvertPath
    /// finds any.
    /// </summary>
    public partial class ConvertQueryWin : Window
    {
        App m_App = (App)Application.Current;

        public ConvertQueryWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window closes as soon as it loads only when both paths report nothing; if either
            // finds data, the question stays up.
            if (!m_App.m_AppConvert.Check7xExist() && !m_App.m_AppGBConvert.Check7xExist())
            {
                Close();
            }
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            foreach (ConvertPath convert in new ConvertPath[] { m_App.m_AppConvert, m_App.m_AppGBConvert })
            {
                if (convert.Check7xExist())
                {
                    // Each path has its own try, so a failed conversion of one is only logged and
                    // the other path is still converted.
                    try
                    {
                        new LoadDll().ConvertALLData(ref convert.g_st7xConvet, ref convert.g_stTarget, ZipJob.AllKinds);
                    }
                    catch (Exception err)
                    {
                        m_App.m_cDebug.WriteLine(err.Message);
                    }
                }
            }
            // The window closes after the loop whether or not the conversions succeeded.
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
