/*
 * Turns a sample rate in kHz and a quality from 1 to 100 into the MediaRecorder sampling rate and
 * AAC bit rate used for recording.
 */
namespace CustomForms.Droid.Helpers
{
    public static class AudioHelper
    {
        public struct AudioPreset
        {
            public int BitRate;
            public int SampleRate;
        }
        
        public static AudioPreset GetPreset(int sampleRate, int quality)
        {
            // Out-of-range quality is clamped, so 0 acts as 1 and 150 acts as 100.
            if (quality < 1)
            {
                quality = 1;
            } else if (quality > 100)
            {
                quality = 100;
            }

            AudioPreset preset = new AudioPreset();
            
            // Requested sample rate is part of platform guaranteed supported rates: 8, 16, 22.05, 24, 32, 44.1, 48 kHz
            if (sampleRate == 48)
            {
                preset.SampleRate = 48000;
                preset.BitRate = 192000;
            }
            else if (sampleRate == 32)
            {
                preset.SampleRate = 32000;
                preset.BitRate = 128000;
            }
            else if (sampleRate == 16)
            {
                preset.SampleRate = 16000;
                preset.BitRate = 64000;
            }
            else if (sampleRate == 8)
            {
                preset.SampleRate = 8000;
                preset.BitRate = 32000;
            }
            else // default + 24 kHz
            {
                // Any unlisted rate, including 22 and 44, gets 24000 Hz at 96000 bps.
                preset.SampleRate = 24000;
                preset.BitRate = 96000;
            }

            // Floating division keeps fractions: quality 50 at 48 kHz gives 0.5 × 192000 = 96000
            // bps, and quality 1 at 8 kHz gives 320 bps.
            var qualityFactor = quality / 100.0;
            
            preset.BitRate = (int) (qualityFactor * preset.BitRate);

            return preset;
        }
    }
}
