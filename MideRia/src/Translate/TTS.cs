/*
 * Turns text into speech: a native engine wrapper writes a .wav file for a language code into a
 * temp folder, and a WPF MediaPlayer plays that file. Init must run first, since it creates the
 * player on the UI dispatcher, initializes the engine and prepares the folder; UnInit releases
 * them. StartSpeak maps the code through IsLangSupport, synthesizes, and starts playback, and
 * SpeakCompleted fires when playback ends. When the engine reports that its runtime or a language
 * is missing, the class raises TtsHideWindow, shuts itself down and launches an elevated helper.
 * The helper's exit code becomes a message passed back through TtsShowWindow.
 */
#region Using Directives
using ppspttsnet;

using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Win32;

using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using MideRia.Properties;
#endregion

namespace MideRia.Translate
{
    /// <summary>
    /// All state lives in static fields, so the empty constructor creates neither engine nor
    /// player, and every instance shares the same ones.
    /// </summary>
    class TTS
    {
        public const string Arg_Check2010AndRuntime = "6666";

        /// <summary>
        /// Passed as the helper's third argument by InstallFullLanguages.
        /// </summary>
        public const string Arg_DownLoadAndInstallTTS = "6667";

        /// <summary>
        /// Passed by InstallMissingLanguages, followed by the engine language id as a fourth
        /// argument.
        /// </summary>
        public const string Arg_InstallSingleLang = "6668";


        /// <summary>
        /// Exit codes read from the helper in P_Exited.
        /// </summary>
        public const int RESULT_SUCCEED = 1000;
        /// <summary>
        /// P_Exited maps 0, 1 and -103 to the general install error, -102 to the download error,
        /// and -100 and -101 to the aborted message. RESULT_SUCCEED and any code not listed produce
        /// no message.
        /// </summary>
        public const int RESULT_FAILED = 0;
        public const int error_Terminate_FAILED = 1;
        public const int error_AbortInstall = -100;
        public const int error_AbortDownload = -101;
        public const int error_DownloadFailed = -102;
        public const int error_Unknown = -103;
        /// <summary>
        /// Already wrapped in double quotes, so it can be prepended to the argument string as one
        /// quoted token.
        /// </summary>
        private const string PRODUCT_NAME = "\"VIATALK2\"";

        /// <summary>
        /// Resolved under the TTS folder next to the application's base directory, which ends with
        /// a separator, so plain concatenation yields a full path.
        /// </summary>
        private static readonly string helperPath =
            AppDomain.CurrentDomain.BaseDirectory + @"TTS\ppmsttsautorun.exe";

        public List<string> SpeakList = new List<string>();

        public TTS()
        { 
        }

        // TTS Status
        enum TTS_Status
        {
            /// <summary>
            /// Codes returned by TTSToAudioFile and compared in StartSpeak's switch; Err_Unknown
            /// (-6) has no case of its own and falls to the default branch, which also logs the
            /// path and text.
            /// </summary>
            Err_Succeed = 0,
            Err_OutOfRange_LangId = -1,
            Err_MSSpeechPlatformRuntimeNotInstalled = -2,
            Err_MSSpeechPlatformRuntimLanguageNotInstalled = -3,
            Err_NullOrEmptyParameter = -4,
            Err_SomeAppUsingCannotAccessTheWaveFile = -5,
            Err_Unknown = -6
        }


        #region Online TTS Connection

        /// <summary>
        /// Engine language ids passed to TTSToAudioFile. A value of -1 marks a language with no
        /// engine voice; IsLangSupport returns it and StartSpeak rejects it. The real ids are not
        /// contiguous (English 11, Italian 20), so they cannot be derived from an enum order.
        /// </summary>
        public const int PPONLINETTS_LANG_AFRIKAANS                         = -1;
        public const int PPONLINETTS_LANG_ALBANIAN                          = -1;
        public const int PPONLINETTS_LANG_ARABIC                            = -1;
        public const int PPONLINETTS_LANG_CATALAN                           = 4;
        public const int PPONLINETTS_LANG_CHINESE_SIMPLIFIED                = 5;
        public const int PPONLINETTS_LANG_CHINESE_TRADITIONAL               = 6;
        public const int PPONLINETTS_LANG_CROATIAN                          = -1;
        public const int PPONLINETTS_LANG_CZECH                             = -1;
        public const int PPONLINETTS_LANG_DANISH                            = 9;
        public const int PPONLINETTS_LANG_DUTCH                             = 10;
        public const int PPONLINETTS_LANG_ENGLISH                           = 11;
        public const int PPONLINETTS_LANG_FINNISH                           = 12;
        public const int PPONLINETTS_LANG_FRENCH                            = 13;
        public const int PPONLINETTS_LANG_GERMAN                            = 14;
        public const int PPONLINETTS_LANG_GREEK                             = -1;
        public const int PPONLINETTS_LANG_HINDI                             = -1;
        public const int PPONLINETTS_LANG_HUNGARIAN                         = -1;
        public const int PPONLINETTS_LANG_ICELANDIC                         = -1;
        public const int PPONLINETTS_LANG_INDONESIAN                        = -1;
        public const int PPONLINETTS_LANG_ITALIAN                           = 20;
        public const int PPONLINETTS_LANG_JAPANESE                          = 21;
        public const int PPONLINETTS_LANG_KOREAN                            = 22;
        public const int PPONLINETTS_LANG_LATVIAN                           = -1;
        public const int PPONLINETTS_LANG_MACEDONIAN                        = -1;
        public const int PPONLINETTS_LANG_MALAY                             = -1;
        public const int PPONLINETTS_LANG_NORWEGIAN                         = 26;
        public const int PPONLINETTS_LANG_POLISH                            = 27;
        public const int PPONLINETTS_LANG_PORTUGUESE                        = 28;
        public const int PPONLINETTS_LANG_ROMANIAN                          = -1;
        public const int PPONLINETTS_LANG_RUSSIAN                           = 30;
        public const int PPONLINETTS_LANG_SERBIAN                           = -1;
        public const int PPONLINETTS_LANG_SLOVAK                            = -1;
        public const int PPONLINETTS_LANG_SPANISH                           = 33;
        public const int PPONLINETTS_LANG_SWAHILI                           = -1;
        public const int PPONLINETTS_LANG_SWEDISH                           = 35;
        public const int PPONLINETTS_LANG_TURKISH                           = -1;
        public const int PPONLINETTS_LANG_VIETNAMESE                        = -1;
        public const int PPONLINETTS_LANG_WELSH                             = -1;
        public const int PPONLINETTS_LANG_CHINESE_HK                        = 39;

        public const int PPONLINETTS_ERROR_SUCCESS                          = 0;    /** Success */
        public const int PPONLINETTS_ERROR_FAIL                             = 1;    /** Fail */
        public const int PPONLINETTS_ERROR_NETUNAVAILABLE                   = 2;    /** Network is unavailable*/
        public const int PPONLINETTS_ERROR_PARAMETER_INVALID                = 3;    /** Parameter is invalid*/

        public const int SOLLANO_ONLINETTS_MAXSTRINGLENGTH = 300;      // max word count of one online tts string

        #endregion

        #region Event
        /// <summary>
        /// Raised from MediaPlayer_MediaEnded with a null sender and null arguments, so handlers
        /// must not read either.
        /// </summary>
        public static event EventHandler SpeakCompleted;

        /// <summary>
        /// Carries the message for TtsShowWindow. Error is null when the helper reported success or
        /// a code with no mapped message; it holds the exception text when the launch itself
        /// failed.
        /// </summary>
        internal class TtsInstallArgs : EventArgs
        {
            public TtsInstallArgs(string error)
            {
                this.Error = error;
            }

            public string Error
            {
                get;
            }
        }

        /// <summary>
        /// Raised from P_Exited on the thread reporting the process exit, not on the UI thread, so
        /// handlers that touch WPF controls must marshal to the dispatcher themselves.
        /// </summary>
        public static event EventHandler<TtsInstallArgs> TtsShowWindow;
        /// <summary>
        /// Raised by both install methods just before UnInit and the helper launch.
        /// </summary>
        public static event EventHandler TtsHideWindow;
        public static event EventHandler TtsCloseApp;

        #endregion

        /// <summary>
        /// Created once by Init and set back to null by UnInit_Dispatcher, so the next Init builds
        /// and initializes a fresh engine.
        /// </summary>
        static ppspttsnet.ppspttsnet_Class g_ppspttsnetClass;

        /// <summary>
        /// Created on the UI dispatcher because MediaPlayer is a dispatcher-bound WPF object.
        /// UnInit closes it but keeps the reference, so a later Init reuses the same instance and
        /// its single MediaEnded subscription.
        /// </summary>
        static System.Windows.Media.MediaPlayer mediaPlayer;

        /// <summary>
        /// Null until Init runs; it ends in a backslash so StartSpeak can append file names
        /// directly.
        /// </summary>
        static String g_strAudioFilePath = null;


        #region TTS Public Function

        // global init, must call before use tts service
        public static void Init()
        {
            // Requires Application.Current to exist, since both the player creation and the
            // teardown go through its dispatcher.
            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Init...");

            // When called off the UI thread, Invoke blocks until Init_Dispatcher has run there, so
            // the player exists before the engine is set up.
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                Init_Dispatcher();
            else
                System.Windows.Application.Current.Dispatcher.Invoke(Init_Dispatcher);

            // The null guard means repeated Init calls keep the existing engine; Initialize runs
            // only right after a new instance is created.
            if (g_ppspttsnetClass == null)
            {
                g_ppspttsnetClass = new ppspttsnet.ppspttsnet_Class();
                g_ppspttsnetClass.Initialize();
            }

            //create temp directory
            g_strAudioFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\PPTTS\";
            // A failure to create the folder is only logged; Init still completes and the path
            // stays set for StartSpeak.
            if (!System.IO.Directory.Exists(g_strAudioFilePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(g_strAudioFilePath);
                }
                catch (Exception ex)
                {
                    TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Cannot create temp direcroty: " + ex);
                }
            }

            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Init... done.");
        }

        // global uninit, must call when no more use
        public static void UnInit()
        {
            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Uninit...");

            // Unlike Init, the whole teardown, engine included, runs on the dispatcher thread.
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                UnInit_Dispatcher();
            else
                System.Windows.Application.Current.Dispatcher.Invoke(UnInit_Dispatcher);

            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Uninit... done.");
        }

        internal static void Init_Dispatcher()
        {
            // The guard makes sure the MediaEnded handler is attached only once, however many
            // times Init runs.
            if (mediaPlayer == null)
            {
                mediaPlayer = new System.Windows.Media.MediaPlayer();
                mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
            }
        }

        internal static void UnInit_Dispatcher()
        {
            // The engine is uninitialized and dropped so that Init can later create a new one.
            if (g_ppspttsnetClass != null)
            {
                g_ppspttsnetClass.Uninitialize();
                g_ppspttsnetClass = null;
            }

            // Stopping and closing release the current file, but the player reference is kept for
            // reuse.
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Close();
            }
        }



        /// check support language
        /// -1 means 'not support'
        public static int IsLangSupport(string langCode)
        {
            // Null or empty codes return -1 without any matching.
            if (String.IsNullOrEmpty(langCode))
                return -1;

            // Matches are exact and case-sensitive. "de" gives 14 and "zh-HK" gives 39. "ar" hits
            // a constant that is -1, and "DE" or "de-DE" match nothing, so each of these three
            // ends as -1.
            int iLanguageCode = -1;
            if (langCode.Equals("af"))
                iLanguageCode = PPONLINETTS_LANG_AFRIKAANS;
            else if (langCode.Equals("sq"))
                iLanguageCode = PPONLINETTS_LANG_ALBANIAN;
            else if (langCode.Equals("ar"))
                iLanguageCode = PPONLINETTS_LANG_ARABIC;
            else if (langCode.Equals("ca"))
                iLanguageCode = PPONLINETTS_LANG_CATALAN;
            else if (langCode.Equals("zh-CN"))
                iLanguageCode = PPONLINETTS_LANG_CHINESE_SIMPLIFIED;
            else if (langCode.Equals("zh-TW"))
                iLanguageCode = PPONLINETTS_LANG_CHINESE_TRADITIONAL;
            else if (langCode.Equals("zh-HK"))
                iLanguageCode = PPONLINETTS_LANG_CHINESE_HK;
            else if (langCode.Equals("hr"))
                iLanguageCode = PPONLINETTS_LANG_CROATIAN;
            else if (langCode.Equals("cs"))
                iLanguageCode = PPONLINETTS_LANG_CZECH;
            else if (langCode.Equals("da"))
                iLanguageCode = PPONLINETTS_LANG_DANISH;
            else if (langCode.Equals("nl"))
                iLanguageCode = PPONLINETTS_LANG_DUTCH;
            else if (langCode.Equals("en"))
                iLanguageCode = PPONLINETTS_LANG_ENGLISH;
            else if (langCode.Equals("fi"))
                iLanguageCode = PPONLINETTS_LANG_FINNISH;
            else if (langCode.Equals("fr"))
                iLanguageCode = PPONLINETTS_LANG_FRENCH;
            else if (langCode.Equals("de"))
                iLanguageCode = PPONLINETTS_LANG_GERMAN;
            else if (langCode.Equals("el"))
                iLanguageCode = PPONLINETTS_LANG_GREEK;
            else if (langCode.Equals("hi"))
                iLanguageCode = PPONLINETTS_LANG_HINDI;
            else if (langCode.Equals("hu"))
                iLanguageCode = PPONLINETTS_LANG_HUNGARIAN;
            else if (langCode.Equals("is"))
                iLanguageCode = PPONLINETTS_LANG_ICELANDIC;
            else if (langCode.Equals("id"))
                iLanguageCode = PPONLINETTS_LANG_INDONESIAN;
            else if (langCode.Equals("it"))
                iLanguageCode = PPONLINETTS_LANG_ITALIAN;
            else if (langCode.Equals("ja"))
                iLanguageCode = PPONLINETTS_LANG_JAPANESE;
            else if (langCode.Equals("ko"))
                iLanguageCode = PPONLINETTS_LANG_KOREAN;
            else if (langCode.Equals("lv"))
                iLanguageCode = PPONLINETTS_LANG_LATVIAN;
            else if (langCode.Equals("mk"))
                iLanguageCode = PPONLINETTS_LANG_MACEDONIAN;
            else if (langCode.Equals("ms"))
                iLanguageCode = PPONLINETTS_LANG_MALAY;
            else if (langCode.Equals("no"))
                iLanguageCode = PPONLINETTS_LANG_NORWEGIAN;
            else if (langCode.Equals("pl"))
                iLanguageCode = PPONLINETTS_LANG_POLISH;
            else if (langCode.Equals("pt"))
                iLanguageCode = PPONLINETTS_LANG_PORTUGUESE;
            else if (langCode.Equals("ro"))
                iLanguageCode = PPONLINETTS_LANG_ROMANIAN;
            else if (langCode.Equals("ru"))
                iLanguageCode = PPONLINETTS_LANG_RUSSIAN;
            else if (langCode.Equals("sr"))
                iLanguageCode = PPONLINETTS_LANG_SERBIAN;
            else if (langCode.Equals("sk"))
                iLanguageCode = PPONLINETTS_LANG_SLOVAK;
            else if (langCode.Equals("es"))
                iLanguageCode = PPONLINETTS_LANG_SPANISH;
            else if (langCode.Equals("sw"))
                iLanguageCode = PPONLINETTS_LANG_SWAHILI;
            else if (langCode.Equals("sv"))
                iLanguageCode = PPONLINETTS_LANG_SWEDISH;
            else if (langCode.Equals("tr"))
                iLanguageCode = PPONLINETTS_LANG_TURKISH;
            else if (langCode.Equals("vi"))
                iLanguageCode = PPONLINETTS_LANG_VIETNAMESE;
            else if (langCode.Equals("cy"))
                iLanguageCode = PPONLINETTS_LANG_WELSH;
            else
                iLanguageCode = -1;

            return iLanguageCode;
        }

        /// <summary>
        /// The ordinal values 0 through 8 are sent as the helper's UI-language argument, so the
        /// member order must not change; US English is 2.
        /// </summary>
        private enum GuiLang
        {
            UI_LANG_CN_TRADITIONAL,         // 繁體中文
            UI_LANG_CN_SIMPLIFIED,          // 簡體中文
            UI_LANG_US_ENGLISH,             // 美式英語(通用)
            UI_LANG_JAPANEASE,              // 日文
            UI_LANG_KOREAN,                 // 韓文
            UI_LANG_FRENCH,                 // 法文
            UI_LANG_GERMAN,                 // 德文
            UI_LANG_ITALIAN,                // 義大利文
            UI_LANG_SPANISH,                // 西班牙文
        };

        private static int LangCodeToUiLang(string langCode)
        {
            // Expects full culture names: "fr-FR" gives 5. Bare codes like "fr", other regions
            // like "en-GB", and the empty invariant-culture name all fall back to 2. A null code
            // would throw, but both callers pass CultureInfo.CurrentUICulture.Name.
            int nLang = (int)GuiLang.UI_LANG_US_ENGLISH;
            if (langCode.Equals("zh-TW"))
                nLang = (int)GuiLang.UI_LANG_CN_TRADITIONAL;
            else if (langCode.Equals("zh-CN"))
                nLang = (int)GuiLang.UI_LANG_CN_SIMPLIFIED;
            else if (langCode.Equals("ja-JP"))
                nLang = (int)GuiLang.UI_LANG_JAPANEASE;
            else if (langCode.Equals("ko-KR"))
                nLang = (int)GuiLang.UI_LANG_KOREAN;
            else if (langCode.Equals("fr-FR"))
                nLang = (int)GuiLang.UI_LANG_FRENCH;
            else if (langCode.Equals("de-DE"))
                nLang =(int)GuiLang.UI_LANG_GERMAN;
            else if (langCode.Equals("it-IT"))
                nLang = (int)GuiLang.UI_LANG_ITALIAN;
            else if (langCode.Equals("es-ES"))
                nLang = (int)GuiLang.UI_LANG_SPANISH;

            return nLang;
        }


        // try get supportted language name with language code
        // return null means 'not support'
        public static String TryGetSupportLanguageName(String langCode)
        {
            // Uses ==, so a null code returns null instead of throwing. The names come from the
            // LangNames resources, and any code not listed here, for example "ar", returns null.
            if (langCode == "nl")
            {
                return Properties.LangNames.IDS_TRAN_DUTCH_Netherlands;
            }
            else if (langCode == "no")
            {
                return Properties.LangNames.IDS_TRAN_NORWEGIAN_Bokmal;
            }
            else if (langCode == "pt")
            {
                return Properties.LangNames.IDS_TRAN_PORTUGUESE_Portugal;
            }
            else if (langCode == "ca")
            {
                return Properties.LangNames.IDS_TRAN_CATALAN;
            }
            else if (langCode == "zh-CN")
            {
                return Properties.LangNames.IDS_TRAN_CHINESE_SIMPLIFIED;
            }
            else if (langCode == "zh-TW")
            {
                return Properties.LangNames.IDS_TRAN_CHINESE_TRADITIONAL;
            }
            else if (langCode == "da")
            {
                return Properties.LangNames.IDS_TRAN_DANISH;
            }
            else if (langCode == "en")
            {
                return Properties.LangNames.IDS_TRAN_ENGLISH;
            }
            else if (langCode == "fi")
            {
                return Properties.LangNames.IDS_TRAN_FINNISH;
            }
            else if (langCode == "fr")
            {
                return Properties.LangNames.IDS_TRAN_FRENCH;
            }
            else if (langCode == "de")
            {
                return Properties.LangNames.IDS_TRAN_GERMAN;
            }
            else if (langCode == "it")
            {
                return Properties.LangNames.IDS_TRAN_ITALIAN;
            }
            else if (langCode == "ja")
            {
                return Properties.LangNames.IDS_TRAN_JAPANESE;
            }
            else if (langCode == "ko")
            {
                return Properties.LangNames.IDS_TRAN_KOREAN;
            }
            else if (langCode == "pl")
            {
                return Properties.LangNames.IDS_TRAN_POLISH;
            }
            else if (langCode == "ru")
            {
                return Properties.LangNames.IDS_TRAN_RUSSIAN;
            }
            else if (langCode == "es")
            {
                return Properties.LangNames.IDS_TRAN_SPANISH;
            }
            else if (langCode == "sv")
            {
                return Properties.LangNames.IDS_TRAN_SWEDISH;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when synthesis succeeded and playback was started; every failure path
        /// returns false.
        /// </summary>
        public static bool StartSpeak(string langCode, string text)
        {
            // Empty text and unsupported languages return false before the engine is touched.
            if (String.IsNullOrEmpty(text))
                return false;

            // check lang id support
            int iLang = IsLangSupport(langCode);
            if (iLang < 0)
                return false;

            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "StartSpeak() iLang=" + iLang.ToString());

            // Precondition: Init has run. Otherwise the null engine or player throws here, and the
            // catch turns that into false.
            try
            {
                // speak
                string strMediaFile = g_strAudioFilePath + DateTime.Now.ToString("yyyyMMdd-HHmmssfff") + ".wav";
                // The file name is the local time down to milliseconds, so each call writes a
                // separate .wav file in the temp folder.
                int nResult = g_ppspttsnetClass.TTSToAudioFile(iLang, text, strMediaFile);
                // The switch only logs, except for two codes. -2 starts the full installer, and -3
                // installs just iLang. In both cases the engine is uninitialized before false is
                // returned.
                switch (nResult)
                {
                    case (int)TTS_Status.Err_Succeed:
                        TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TTS Succeed.");
                        break;
                    case (int)TTS_Status.Err_OutOfRange_LangId:
                        TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : Lang Id is out of range !");
                        break;
                    case (int)TTS_Status.Err_MSSpeechPlatformRuntimeNotInstalled:
                        TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : MS Speech Platform Runtime Not Installed !");
                        InstallFullLanguages();
                        break;
                    case (int)TTS_Status.Err_MSSpeechPlatformRuntimLanguageNotInstalled:
                        TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : MS Speech Platform Runtime Language Not Installed !");
                        InstallMissingLanguages(iLang);
                        break;
                    case (int)TTS_Status.Err_NullOrEmptyParameter:
                        TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : Null or empty parameter !");
                        break;
                    case (int)TTS_Status.Err_SomeAppUsingCannotAccessTheWaveFile:
                        TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Error : Some App is using the .wav file, cannot access it !");
                        break;
                    default:
                        TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, String.Format("Error : Unknown ! nResult={0}, lang id={1}, path={2}, text={3}.", nResult, iLang, strMediaFile, text));
                        break;
                }

                // Only Err_Succeed goes on to playback; the install-triggering codes also return
                // false, after the helper has been started.
                if (nResult != (int)TTS_Status.Err_Succeed)
                    return false;

                TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "StartSpeak() playing: " + strMediaFile);

                // play the audio
                Uri mediaUri = new Uri(strMediaFile);
                // Stopping and closing first lets a new call replace whatever is playing. Play
                // returns at once, so true means playback began, and SpeakCompleted marks its end.
                mediaPlayer.Stop();
                mediaPlayer.Close();
                mediaPlayer.Open(mediaUri);
                mediaPlayer.Play();

                TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "StartSpeak() playing done.");
                return true;
            }
            catch (Exception e)
            {
                TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "StartSpeak() exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs on the UI thread because the player was created there; SpeakCompleted handlers
        /// therefore run on that thread too.
        /// </summary>
        private static void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "MediaPlayer_MediaEnded()");

            // fire SpeakCompleted event
            if (SpeakCompleted != null)
                SpeakCompleted(null, null);
        }

        /// <summary>
        /// Does nothing before Init, because the player is still null.
        /// </summary>
        public static void StopSpeak()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Close();
            }
        }

        #endregion


        #region Private Function

        //
        // invoke 'download tts' program
        //

        private static void InstallFullLanguages()
        {
            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "InstallFullLanguages()...");

            try
            {
                // Order matters: the UI is hidden and the engine released before the helper
                // starts. The engine stays uninitialized until Init runs again, and only
                // P_Exited's TtsShowWindow reports the end.
                TtsHideWindow?.Invoke(null, null);
                UnInit();
                int uiLang = LangCodeToUiLang(System.Globalization.CultureInfo.CurrentUICulture.Name);
                // Example: with UI culture "fr-FR", the arguments are PRODUCT_NAME followed by "5"
                // and "6667", each in its own quotes.
                String args = PRODUCT_NAME + " \"" + uiLang.ToString() + "\" \"" + Arg_DownLoadAndInstallTTS + "\"";

                TTS.WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "args=" + args);

                ProcessStartInfo info = new ProcessStartInfo(helperPath, args);

                Process p = new Process();
                p.StartInfo = info;
                // The "runas" verb requests elevation. EnableRaisingEvents must be true, or
                // Exited, and with it P_Exited, never fires.
                p.StartInfo.Verb = "runas";
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(P_Exited);
                p.Start();

            }
            catch (Exception ex)
            {
                // If the launch throws, for example when elevation is declined, TtsShowWindow is
                // raised at once with the exception text, since P_Exited will never run.
                TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "InstallFullLanguages error " + ex.ToString());
                TtsShowWindow?.Invoke(null, new TtsInstallArgs(ex.Message));
            }
        }

        private static void InstallMissingLanguages(int iLangId)
        {
            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "InstallMissingLanguages()...");

            try
            {
                TtsHideWindow?.Invoke(null, null);
                UnInit();
                int uiLang = LangCodeToUiLang(System.Globalization.CultureInfo.CurrentUICulture.Name);
                // Same flow as InstallFullLanguages, plus the engine language id as a fourth
                // quoted argument. For "de" under UI culture "de-DE", the arguments after
                // PRODUCT_NAME are "6", "6668" and "14".
                String args = PRODUCT_NAME + " \"" + uiLang.ToString() + "\" \"" + Arg_InstallSingleLang +
                    "\" \"" + iLangId.ToString() + "\"";

                TTS.WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "args=" + args);

                ProcessStartInfo info = new ProcessStartInfo(helperPath, args);

                Process p = new Process();
                p.StartInfo = info;
                p.StartInfo.Verb = "runas";
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(P_Exited);
                p.Start();

            }
            catch (Exception ex)
            {
                TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "InstallMissingLanguages iLangId " + iLangId + ", error " + ex.ToString());
                TtsShowWindow?.Invoke(null, new TtsInstallArgs(ex.Message));
            }
        }

        private static void P_Exited(Object sender, EventArgs e)
        {
            TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "P_Exited() ...");

            try
            {
                // The sender is the Process started by one of the install methods; this handler
                // runs on a thread-pool thread once the helper exits.
                Process p = (Process)sender;

                // ExitCode is read before Close, because Close releases the process handle the
                // value comes from.
                int exitCode = p.ExitCode;
                if (exitCode == RESULT_SUCCEED)
                    TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "P_Exited() install success.");
                else
                    TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "P_Exited() install error code=" + exitCode.ToString());

                // The one-second sleep below blocks this pool thread, not the UI, before
                // TtsShowWindow is raised.
                p.Close();

                // map the installer's exit code to a message for the UI
                string error = null;
                // Example: exit code -102 gives TTS_Download_Failed followed by " (-102)". A code
                // of 1000, or any code not listed, leaves error null.
                switch (exitCode)
                {
                    case RESULT_FAILED:
                    case error_Terminate_FAILED:
                    case error_Unknown:
                        error = Properties.Resources.TTS_Install_Error + " (" + exitCode.ToString() + ")";
                        break;
                    case error_DownloadFailed:
                        error = Properties.Resources.TTS_Download_Failed + " (" + exitCode.ToString() + ")";
                        break;
                    case error_AbortInstall:
                    case error_AbortDownload:
                        error = Properties.Resources.TTS_Install_Aborted + " (" + exitCode.ToString() + ")";
                        break;
                }

                // wait 1 second to let ttsservice fully initialize
                System.Threading.Thread.Sleep(1000);

                // notify UI front end restart TTS Service
                if (TtsShowWindow != null)
                    TtsShowWindow(null, new TtsInstallArgs(error));

                TTS.WriteLog(LOG_LEVEL.LL_TRACE_LOG, "P_Exited() ... done.");
            }
            catch (Exception ex)
            {
                // Any failure, including an exception thrown by a TtsShowWindow handler, is only
                // logged.
                TTS.WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "P_Exited() exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Tags every entry with the "OnlineTTS" category, so all messages from this class share
        /// one log source.
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("OnlineTTS", level, log);
        }

        #endregion
    }
}
