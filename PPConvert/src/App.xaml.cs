/*
 * Starts a single-instance WPF application that reads its command-line switches into public
 * fields, builds two ConvertPath objects from an optional config path and picks the first window
 * to show. The backup runs before the language check, so a run without a language switch still
 * backs up and then shuts down. A restore request replaces the 7x flag with the result of the
 * restore check. The debug flag decides whether a log file under the common application data
 * folder is created before the trace listener is built.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;
namespace PPConvert
{
    public partial class App : Application
    {
        Mutex m_mutex;

        public bool m_IsDebug = false;

        public MyTraceListener m_cDebug;

        public bool m_Is7x = false;

        public bool m_IsBackupMode = false;
        public bool m_IsRestoreMode = false;

        public string strLang = "";
        public string strExport = "";
        public string m_strStyle = "cynonor";

        public ConvertPath m_AppConvert;
        public ConvertPath m_AppGBConvert;

        public string m_cfgPath = "";


        private App() {
            string MutexName = "Sollano.Convert";
            bool createdNew;
            // A named mutex keeps this to one running instance per machine session. createdNew is
            // false when another instance already owns it, so this one shuts down.
            m_mutex = new Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                Shutdown();
            }
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + "\\Sollano\\CynoNor8\\_debuginfo";
            // Each argument is tested against every switch by substring, so one argument can set
            // several flags, and a later argument of the same switch overwrites an earlier value.
            foreach (string arg in e.Args)
            {
                // Backup Mode
                if (arg.Contains("-BackUp"))
                {
                    m_IsBackupMode = true;                    
                }

                // Restore Mode
                if (arg.Contains("-Restore"))
                {
                    m_IsRestoreMode = true;                   
                }

                // Language
                if (arg.Contains("-lang"))
                {                    
                    // The first five characters are dropped, so "-langen" yields "en".
                    strLang = arg.Substring(5);
                }
                if (arg.Contains("-Convert7x"))
                {
                    m_Is7x = true;
                }

                // Unlike the other switches, debug needs an exact match.
                if (arg == "-debug")
                {
                    m_IsDebug = true;                    
                }

                if (arg.Contains("-style"))
                {
                    // "-styleppjr" gives "ppjr"; without the switch the default "cynonor" stays.
                    m_strStyle = arg.Substring("-style".Length);
                }

                if(arg.Contains("-cfgPath"))
                {
                    // "-cfgPathcfg" gives "cfg"; without the switch both converters get the empty
                    // string.
                    m_cfgPath = arg.Substring("-cfgPath".Length);
                }

            }

            // Both converters share one config path and differ only in type id; they are built
            // before the mode handling because backup and restore call into the first one.
            m_AppConvert = new ConvertPath(ConvertPath.TypeID.EZGO, m_cfgPath);
            m_AppGBConvert = new ConvertPath(ConvertPath.TypeID.EZGOGB, m_cfgPath);

            #region Backup/Restore
        
            if (m_IsBackupMode)
            {
                m_AppConvert.MultiUserBackup();
            }


            if (m_IsRestoreMode)
            {
                // This overrides any -Convert7x switch: if a restore exists, the zip selection
                // window opens; otherwise the query window does.
                m_Is7x = !m_AppConvert.CheckRestoreExist();                
            }
            #endregion

            // Check Parameter
            if (strLang == "")
            {
                Shutdown();                
                // Returning here skips the rest of startup, so no start window is set and m_cDebug
                // stays null.
                return;
            }
            else if (m_IsDebug)
            {
                if (System.IO.Directory.Exists(logPath) == false)
                {                    
                    System.IO.Directory.CreateDirectory(logPath);
                }
                // Only in debug mode does logPath become a file path; otherwise the listener
                // receives the folder path.
                logPath += "\\_PPConvert.txt";

                if (System.IO.File.Exists(logPath) == false)
                {                    
                    // Close releases the handle of the new empty file, leaving it free for the
                    // listener to open.
                    System.IO.File.CreateText(logPath).Close();                   
                }
            }

            if (m_Is7x)
            {
                this.StartupUri = new Uri("ConvertQueryWin.xaml", UriKind.Relative);

            }
            else
            {
                this.StartupUri = new Uri("SelectedZipWindow.xaml", UriKind.Relative);
            }            

            // The listener is created on every run that gets this far, with the debug flag passed
            // in alongside the path.
            m_cDebug = new MyTraceListener(logPath, m_IsDebug);
            m_cDebug.WriteLine(m_cfgPath);
            base.OnStartup(e);
        }

    } // class
} // namesapce
