using System.Collections.ObjectModel;
using System.Speech.Synthesis;

namespace Gw2Overlay
{
    /// <summary>
    /// Speaks the capture announcements of every window through Windows speech.
    /// </summary>
    public class TtsService
    {
        public static readonly TtsService Instance = new TtsService();

        private readonly SpeechSynthesizer _synthesizer = new SpeechSynthesizer();

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            return _synthesizer.GetInstalledVoices();
        }

        public void SelectVoice(string name)
        {
            _synthesizer.SelectVoice(name);
        }

        /// <summary>
        /// Queues the text and returns at once; announcements are spoken one after another.
        /// </summary>
        public void Speak(string text)
        {
            _synthesizer.SpeakAsync(text);
        }
    }
}
