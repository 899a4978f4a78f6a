// Stand-in for the AI text service client library (LLMTasksHelper), which cannot be had here.
// Only the members AiTextbox calls. There is no AI text service behind it: every request is
// answered through the caller's callback (or the returned response) as a failure saying so.
// Compiled into MideRia (it takes MideRia.Tools.AppInfo).
using System;
using System.Threading;
using System.Threading.Tasks;
using MideRia.Tools;

namespace LLMTasksHelper
{
    public enum Lang { en, ZhTW, ZhCN, ZhHK, ja, ko, sv, fr, de, it, es }

    public enum ReportStatus { OngoingResponse, EOS, Failed }

    /// <summary>Callers only cast combo indexes to it; no member is named.</summary>
    public enum RewriteStyle { }

    /// <summary>Callers only cast combo indexes to it; no member is named.</summary>
    public enum RewriteAudience { }

    public class AsyncRequestResponse
    {
        public int status;
        public string data;
        public string message;
    }

    public class LLMTasks : IDisposable
    {
        private const string NotAvailable = "The AI text service is not available in this build.";
        private readonly Action<ReportStatus, string> report;
        private readonly Action<string> log;
        private CancellationTokenSource cts = new CancellationTokenSource();

        public LLMTasks(AppInfo appInfo, Lang uiLang, Action<ReportStatus, string> report, Action<string> log, bool isTestApi)
        {
            this.report = report;
            this.log = log;
            log?.Invoke($"LLMTasks stand-in: {appInfo} lang={uiLang} test={isTestApi}, no AI text service.");
        }

        public void RewriteArticle(string input, Lang lang, RewriteStyle style, RewriteAudience audience, string userPrompt)
        {
            ReportFailure("RewriteArticle");
        }

        public void ProofreadArticle(string input, Lang lang)
        {
            ReportFailure("ProofreadArticle");
        }

        public Task<AsyncRequestResponse> Translate(string input, Lang target)
        {
            log?.Invoke("Translate(): " + NotAvailable);
            return Task.FromResult(new AsyncRequestResponse { status = 503, data = null, message = NotAvailable });
        }

        /// <summary>The stand-in talks to no server, so it has no URL to give.</summary>
        public string CheckUrl() => string.Empty;

        public void StopCurrentWork()
        {
            cts.Cancel();
            cts = new CancellationTokenSource();
        }

        public void Dispose()
        {
            cts.Cancel();
        }

        // The answer comes later and off the caller's thread, as a service's would.
        private void ReportFailure(string task)
        {
            log?.Invoke(task + "(): " + NotAvailable);
            CancellationToken token = cts.Token;
            Task.Run(() =>
            {
                if (!token.IsCancellationRequested)
                    report?.Invoke(ReportStatus.Failed, NotAvailable);
            });
        }
    }
}
