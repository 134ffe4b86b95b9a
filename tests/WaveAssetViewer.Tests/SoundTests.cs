/*
 * Checks the sound bar on a generated silent WAV. The bar starts playing by itself when the window
 * opens, stops and puts its progress back to zero when the sound ends, keeps playing past the
 * sound's length with loop on, and stops at once on Stop.
 */
using System.IO;
using Gtk;
using WaveAssetViewer.GTK.Widgets;
using Xunit;

namespace WaveAssetViewer.Tests
{
    public class SoundTests
    {
        /// <summary>A silent 16-bit mono WAV of the given length.</summary>
        private static void Wav(string path, double seconds)
        {
            // There are 8000 samples a second at 2 bytes each. For 0.4 s that is 3200 samples or
            // 6400 data bytes, and the byte rate of 16000 turns that back into 0.4 s.
            int rate = 8000, data = (int)(rate * seconds) * 2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after it: the 4-byte WAVE tag, the 24-byte fmt
                // chunk and the 8-byte data header make 36 bytes, plus the samples.
                writer.Write(36 + data);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                // These are PCM format and one channel, followed by sample rate, byte rate, a
                // block align of 2 and 16 bits a sample.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(data);
                writer.Write(new byte[data]);
            }
        }

        [Fact]
        public void SoundBarPlaysByItselfResetsWhenTheSoundEndsLoopsAndStops()
        {
            using (var gui = new Gui())
            {
                Wav(Path.Combine(gui.Folder, "beep.wav"), 0.4);
                var window = gui.Open(gui.Describe("beep", "SoundModel", "SoundProfileModel"));
                var bar = Gui.Find<SoundBar>(window);

                Gui.Pump(() => bar.IsPlaying, 5000);
                // The bar must stop within 3 s of a 0.4 s sound and reset its progress to 0.
                Gui.Pump(() => !bar.IsPlaying, 3000);
                Assert.Equal(0, Gui.Find<ProgressBar>(bar).Fraction);

                Gui.Find<ToggleButton>(bar, "loopButton").Active = true;
                Gui.Find<Button>(bar, "playButton").Click();
                // One second is more than twice the sound's length, so the bar can still be
                // playing only because it loops, and its fraction must be above zero.
                Gui.PumpFor(1000);
                Assert.True(bar.IsPlaying);
                Assert.InRange(Gui.Find<ProgressBar>(bar).Fraction, 0.001, 1);

                Gui.Find<Button>(bar, "stopButton").Click();
                Assert.False(bar.IsPlaying);
            }
        }
    }
}
