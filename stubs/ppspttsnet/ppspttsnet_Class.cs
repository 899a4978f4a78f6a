// Stand-in for the native speech engine wrapper (ppspttsnet), which cannot be had here.
// Only the members TTS.cs calls. It hands the work on to System.Speech (Windows only), which
// writes the spoken text to a wave file, and answers with the result codes TTS.cs reads.
// Compiled into MideRia.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Speech.Synthesis;

namespace ppspttsnet
{
    public class ppspttsnet_Class
    {
        private const int Succeed = 0, OutOfRangeLangId = -1, RuntimeNotInstalled = -2,
            LanguageNotInstalled = -3, NullOrEmptyParameter = -4, WaveFileInUse = -5, Unknown = -6;

        // Engine language ids as TTS.cs numbers them (PPONLINETTS_LANG_*).
        private static readonly Dictionary<int, string> cultures = new Dictionary<int, string>
        {
            { 4, "ca-ES" }, { 5, "zh-CN" }, { 6, "zh-TW" }, { 9, "da-DK" }, { 10, "nl-NL" },
            { 11, "en-US" }, { 12, "fi-FI" }, { 13, "fr-FR" }, { 14, "de-DE" }, { 20, "it-IT" },
            { 21, "ja-JP" }, { 22, "ko-KR" }, { 26, "nb-NO" }, { 27, "pl-PL" }, { 28, "pt-PT" },
            { 30, "ru-RU" }, { 33, "es-ES" }, { 35, "sv-SE" }, { 39, "zh-HK" },
        };

        private SpeechSynthesizer synthesizer;

        public void Initialize()
        {
            try
            {
                if (synthesizer == null)
                    synthesizer = new SpeechSynthesizer();
            }
            catch (Exception)
            {
                // No speech platform here; TTSToAudioFile reports it.
                synthesizer = null;
            }
        }

        public void Uninitialize()
        {
            synthesizer?.Dispose();
            synthesizer = null;
        }

        public int TTSToAudioFile(int langId, string text, string file)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(file))
                return NullOrEmptyParameter;
            if (!cultures.TryGetValue(langId, out string cultureName))
                return OutOfRangeLangId;
            if (synthesizer == null)
                return RuntimeNotInstalled;
            try
            {
                var voices = synthesizer.GetInstalledVoices(new CultureInfo(cultureName));
                if (voices.Count == 0)
                    return LanguageNotInstalled;
                synthesizer.SelectVoice(voices[0].VoiceInfo.Name);
                synthesizer.SetOutputToWaveFile(file);
                try
                {
                    synthesizer.Speak(text);
                }
                finally
                {
                    synthesizer.SetOutputToNull();
                }
                return Succeed;
            }
            catch (IOException)
            {
                return WaveFileInUse;
            }
            catch (UnauthorizedAccessException)
            {
                return WaveFileInUse;
            }
            catch (Exception)
            {
                return Unknown;
            }
        }
    }
}
