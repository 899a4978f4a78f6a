/*
 * Hosts a WPF text box that sends its whole text, or a selected range of it, to an LLMTasks
 * service for rewriting or proofreading, and streams the reply back into the box. DoAiWork records
 * the request and splits the target text into chunks of roughly 20000 characters. It queues the
 * chunks and starts a session for the first one. Each streamed piece arrives through the Report
 * callback, which appends it to the current result, redraws the box on the UI thread and, at each
 * end of stream, either starts the next queued chunk or raises AiFinished with the rebuilt text.
 * The service exists only after the control has loaded inside a window, and UnInit stops and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Threading.Tasks;
using MideRia.Tools;
using LLMTasksHelper;

namespace MideRia
{
    /// <summary>
    /// Request passed to DoAiWork and kept for the whole run, because Report and StartOneSession
    /// read it again for every chunk.
    /// </summary>
    public class AiEventArgs : EventArgs
    {
        public string FullText = string.Empty;
        /// <summary>
        /// Start and length of the range to process inside FullText; a length of zero means the
        /// whole text is processed.
        /// </summary>
        public int SelectionStartIndex = 0;
        public int SelectionLength = 0;
        /// <summary>
        /// Language code such as "zh-TW", "ja" or "fr", which picks the prompt language and the
        /// culture of the error message; any unmatched code falls back to English.
        /// </summary>
        public string Language = string.Empty;
        /// <summary>
        /// True selects RewriteArticle with the style, audience and user prompt; false selects
        /// ProofreadArticle, which uses none of those three.
        /// </summary>
        public bool IsRewrtire = true;
        /// <summary>
        /// Cast directly to RewriteStyle, and AudienceId to RewriteAudience, so the numbers must
        /// match those enum values.
        /// </summary>
        public int StyleId = 0;
        public int AudienceId = 0;
        public string UserPrompt = string.Empty;
    }

    public partial class AiTextbox : UserControl
    {
        private IntPtr _handle = IntPtr.Zero;
        private const int PARAGRAPH_SIZE_ZH = 20000;
        private const int PARAGRAPH_SIZE_EN = 4096;
        private LLMTasks? llmTasks;
        private Queue<string> paragraphQueue;
        private List<string> resultParagraph;
        private AiEventArgs aiArgs;
        private string rewriteAppend;
        private string rewritePrepend;
        public event EventHandler<TextEventArgs> AiFinished;
        /// <summary>
        /// True from StartAi until the last chunk ends or an error is reported; UnInit uses it to
        /// decide whether to stop running work.
        /// </summary>
        public bool IsAiWorking { get; private set; } = false;
        public double AiFontSize
        {
            get => tbSource.FontSize;
            set => tbSource.FontSize = value;
        }

        public AiTextbox()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Creates the LLMTasks service, so it needs a host window; without one it returns early
        /// and llmTasks stays null.
        /// </summary>
        private void AiTextbox_OnLoaded(object sender, RoutedEventArgs e)
        {
            Window? win = Window.GetWindow(this);
            if (win == null) return;
            if (GeoInfoHelper.IsChina)
            {
                WriteLog($"AiTextbox is China!");
            }

            WindowInteropHelper helper = new WindowInteropHelper(win);
            _handle = helper.Handle;
            
            Lang curLang;
            // The UI culture picks the service's own language; unlisted cultures, including other
            // Chinese or Japanese variants, get English.
            switch (CultureInfo.CurrentUICulture.Name)
            {
                case "zh-TW":
                    curLang = Lang.ZhTW;
                    break;
                case "zh-CN":
                    curLang = Lang.ZhCN;
                    break;
                case "zh-HK":
                    curLang = Lang.ZhHK;
                    break;
                case "ja-JP":
                    curLang = Lang.ja;
                    break;
                case "ko-KR":
                    curLang = Lang.ko;
                    break;
                default:
                    curLang = Lang.en;
                    break;
            }

            var appInfo = new AppInfo
            {
                USER_ID = WpsGoClient.PenId,
                PLATFORM = "Windows",
                PRODUCT_NAME = "MideRia",
                PRODUCT_VERSION = SystemInfo.GetVersionInfo()
            };
            // Report and WriteLog are handed over as callbacks, so streamed results come back
            // through Report.
            llmTasks = new LLMTasks(appInfo, curLang, Report, WriteLog, GlobalEvent.IsTestAPI);
            WriteLog("AiTextbox loaded done.");
        }

        /// <summary>
        /// Must run only after AiTextbox_OnLoaded has created llmTasks, which needs a host
        /// window. The selection must lie inside FullText, or Substring throws.
        /// </summary>
        public void DoAiWork(AiEventArgs args)
        {
            WriteLog($"DoAiWork() Language={args.Language} IsRewrtire={args.IsRewrtire} Style={args.StyleId} Audience={args.AudienceId}");
            // Saved for Report, which needs the selection and mode again when the stream ends.
            aiArgs = args;
            tbSource.Text = aiArgs.FullText;
            if (aiArgs.SelectionLength > 0)
            {
                // With FullText "abcXYZdef", start 3 and length 3, the prefix is "abc", the suffix
                // "def" and "XYZ" is sent to the service; Report later wraps the result in the
                // kept prefix and suffix.
                rewritePrepend = aiArgs.FullText.Substring(0, aiArgs.SelectionStartIndex);
                rewriteAppend = aiArgs.FullText.Substring(aiArgs.SelectionStartIndex + aiArgs.SelectionLength);
                string partialText = aiArgs.FullText.Substring(aiArgs.SelectionStartIndex, aiArgs.SelectionLength);
                StartAi(partialText);
            }
            else
            {
                // Clearing both keeps an earlier selection's text from being wrapped around a
                // full-text result.
                rewritePrepend = rewriteAppend = string.Empty;
                StartAi();
            }
        }
        
        /// <summary>
        /// Groups whole lines into chunks, counting each line's length plus one for its newline. A
        /// chunk is cut only after the running count passes PARAGRAPH_SIZE_ZH, so it can exceed the
        /// limit: lines of 15000 and 6000 characters give 15001 and then 21002, and both go out as
        /// one chunk. Lines are never split, and every line, the last included, ends in "\n".
        /// </summary>
        private static IEnumerable<string> GetParagraphs(string text)
        {
            text = text.Replace("\r\n", "\n");
            string[] paragraphs = text.Split('\n');
            int wordCount = 0;
            string partialParagraph = string.Empty;
            for(int i=0; i< paragraphs.Length; i++)
            {
                wordCount += paragraphs[i].Length + 1;
                partialParagraph = partialParagraph + paragraphs[i] + "\n";
                if (wordCount > PARAGRAPH_SIZE_ZH)
                {
                    yield return partialParagraph;
                    partialParagraph = string.Empty;
                    wordCount = 0;
                }
            }
            // The leftover chunk is dropped if it holds only whitespace, so text with nothing but
            // blank lines yields no chunks.
            if (!string.IsNullOrWhiteSpace(partialParagraph))
                yield return partialParagraph;
        }
        
        private void StartAi(string? selectedText = null)
        {
            WriteLog("StartAi()...");
            IsAiWorking = true;
            // Keeps the user from editing while streamed text is being written into the box.
            tbSource.IsEnabled = false;
            IEnumerable<string> paragraphs;
            if (string.IsNullOrEmpty(selectedText))
            {
                paragraphs = GetParagraphs(tbSource.Text);
            }
            else
            {
                paragraphs = GetParagraphs(selectedText);
            }
            paragraphQueue = new Queue<string>(paragraphs);
            // Starts with one empty slot that Report fills for the first chunk; a new slot is
            // added before each later chunk.
            resultParagraph = new List<string> { string.Empty };
            WriteLog("paragraphs size=" + paragraphQueue.Count);
            // Only the first chunk is sent now; Report sends each later one when the previous
            // stream ends, so chunks run one at a time in order.
            string firstParagraph = paragraphQueue.Dequeue();
            StartOneSession(firstParagraph, false);
            WriteLog("StartAi()... done.");
        }
        
        private void StartOneSession(string input, bool isContinue)
        {
            Lang promptLanguage;
            // Uses short codes such as "ja" and "ko", unlike the culture names in
            // AiTextbox_OnLoaded; any other value falls back to English.
            switch (aiArgs.Language)
            {
                case "zh-TW":
                    promptLanguage = Lang.ZhTW;
                    break;
                case "zh-CN":
                    promptLanguage = Lang.ZhCN;
                    break;
                case "zh-HK":
                    promptLanguage = Lang.ZhHK;
                    break;
                case "ja":
                    promptLanguage = Lang.ja;
                    break;
                case "ko":
                    promptLanguage = Lang.ko;
                    break;
                case "sv":
                    promptLanguage = Lang.sv;
                    break;
                case "fr":
                    promptLanguage = Lang.fr;
                    break;
                case "de":
                    promptLanguage = Lang.de;
                    break;
                case "it":
                    promptLanguage = Lang.it;
                    break;
                case "es":
                    promptLanguage = Lang.es;
                    break;
                default:
                    promptLanguage = Lang.en;
                    break;
            }

            if (aiArgs.IsRewrtire)
            {
                WriteLog("RewriteArticle() promptLanguage=" + promptLanguage);
                // The call returns without a result; text comes back through Report.
                llmTasks!.RewriteArticle(input, promptLanguage, (RewriteStyle)aiArgs.StyleId, (RewriteAudience)aiArgs.AudienceId, aiArgs.UserPrompt);
            }
            else
            {
                WriteLog("ProofreadArticle() promptLanguage=" + promptLanguage);
                llmTasks!.ProofreadArticle(input, promptLanguage);
            }
        }

        /// <summary>
        /// Callback from LLMTasks that may run off the UI thread, so all work is wrapped in update
        /// and run on the dispatcher. Every status, EOS included, first appends its message to the
        /// current chunk's slot.
        /// </summary>
        private void Report(ReportStatus status, string message)
        {
            Action update = () =>
                {
                    resultParagraph[resultParagraph.Count - 1] += message;
                    // Chunk results are joined with Environment.NewLine and wrapped in the kept
                    // prefix and suffix.
                    string paragraph = rewritePrepend + string.Join(Environment.NewLine, resultParagraph) + rewriteAppend;
                    if (status == ReportStatus.EOS)
                    {
                        // An empty queue means this was the last chunk, so the run is finished and
                        // the control is re-enabled.
                        if (paragraphQueue.Count == 0)
                        {
                            tbSource.IsEnabled = true;
                            IsAiWorking = false;
                            WriteLog("Finished all paragraphs.");
                            int selectionStart = 0, selectionLength = 0;
                            if (aiArgs.SelectionLength > 0)
                            {
                                selectionStart = rewritePrepend.Length;
                                // For the earlier example with a result of "XYZ!!", paragraph is
                                // "abcXYZ!!def", so the start is 3 and the length is 11 - 3 - 3 =
                                // 5, which covers exactly the new text.
                                selectionLength = paragraph.Length - selectionStart - rewriteAppend.Length;
                            }
                            this.AiFinished?.Invoke(this, new TextEventArgs
                            {
                                Text = paragraph, 
                                SelectionStart = selectionStart, 
                                SelectionLength = selectionLength,
                                Success = true, 
                                ErrorMessage = null
                            });
                            if (aiArgs.IsRewrtire)
                            {
                                string rewriteType = aiArgs.SelectionLength > 0 ? "Partial Rewrite" : "Full Text Rewrite";
                                string styleName = ((RewriteStyle)aiArgs.StyleId).ToString();
                                string audienceName = ((RewriteAudience)aiArgs.AudienceId).ToString();
                                MatomoAnalytics.TrackAiRewrite(rewriteType, styleName, audienceName);
                            }
                            else
                            {
                                MatomoAnalytics.TrackAiProofread();
                            }
                        }
                        else
                        {
                            // A fresh slot is added before the next session, so the next chunk's
                            // pieces are not appended to the finished one.
                            resultParagraph.Add(string.Empty);
                            string nextParagraph = paragraphQueue.Dequeue();
                            StartOneSession(nextParagraph, true);
                            WriteLog("Continue next paragraph.");
                        }
                    }
                    else if (status == ReportStatus.OngoingResponse)
                    {
                        // Shows the partial text so far and scrolls, so the user can watch the
                        // stream grow.
                        tbSource.Text = paragraph;
                        scrollViewer.ScrollToEnd();
                        WriteLog("Continue reporting.");
                    }
                    else
                    {
                        WriteLog("AI failded with error: " + message);
                        CultureInfo culture;
                        // Only the error text is localized, with zh-HK sharing the zh-TW resources
                        // and every other language using English.
                        switch (aiArgs.Language)
                        {
                            case "zh-TW":
                            case "zh-HK":
                                culture = new CultureInfo("zh-TW");
                                break;
                            case "zh-CN":
                                culture = new CultureInfo("zh-CN");
                                break;
                            case "ja":
                                culture = new CultureInfo("ja-JP");
                                break;
                            case "ko":
                                culture = new CultureInfo("ko-KR");
                                break;
                            default:
                                culture = new CultureInfo("en-US");
                                break;
                        }
                        string strError = Properties.Resources.ResourceManager.GetString("MsgAiRejected", culture) + Environment.NewLine + message;
                        tbSource.IsEnabled = true;
                        IsAiWorking = false;
                        // On failure Text is null and Success false, and the queue is left as is;
                        // the next StartAi builds a new one.
                        this.AiFinished?.Invoke(this, new TextEventArgs
                        {
                            Text = null,
                            SelectionStart = 0, 
                            SelectionLength = 0,
                            Success = false, 
                            ErrorMessage = strError
                        });
                    }
                };
            // Runs directly when already on the UI thread; otherwise it blocks the calling thread
            // until the dispatcher has run the update.
            if (Application.Current.Dispatcher.CheckAccess())
                update();
            else
                Application.Current.Dispatcher.Invoke(update);
        }

        private static void WriteLog(string message)
        {
            Logger.WriteLog("AiTextPreview", LOG_LEVEL.LL_NORMAL_LOG, message);
        }

        private void AiTextbox_OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing if the control never loaded; otherwise it stops any running session before
        /// disposing the service.
        /// </summary>
        public void UnInit()
        {
            if (llmTasks == null) return;
            if (IsAiWorking)
            {
                llmTasks.StopCurrentWork();
            }
            llmTasks.Dispose();
        }
        
        #region TChat
        /// <summary>
        /// Returns a 400 response with the unsupported-translation message when the service was
        /// never created or the language code has no TChat id; otherwise it returns the service's
        /// response unchanged.
        /// </summary>
        public async Task<AsyncRequestResponse> TChatTranslate(string input, string targetLangCode)
        {
            if (llmTasks == null)
            {
                return new AsyncRequestResponse { status = 400, data = null, message = Properties.Resources.MsgUnsupportedTranslation };
            }
            var translateLanguage = Translate.Languages.LanguageCodeToTChatId(targetLangCode);
            if (translateLanguage != null)
            {
                WriteLog("TChatTranslate() target language=" + translateLanguage);
                var result = await llmTasks.Translate(input, translateLanguage.Value);
                WriteLog("TChatTranslate() result=" + result.status);
                return result;
            }
            else
            {
                WriteLog("TChatTranslate() Unknown TChat language: " + targetLangCode);
                return new AsyncRequestResponse { status = 400, data = null, message = Properties.Resources.MsgUnsupportedTranslation };
            }
        }
        public string GetDebugUrl()
        {
            // Returns an empty string when the control has not loaded yet.
            return llmTasks?.CheckUrl() ?? string.Empty;
        }
        #endregion
    }
}
