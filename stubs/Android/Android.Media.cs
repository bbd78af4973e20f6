// Stands in for Android.Media (Mono.Android). This device has no microphone, no camera and no audio output:
// a recorder records nothing (Stop then fails, as Android's does), a player plays zero-length media,
// ExifInterface reads the orientation tag of JPEG files.
using System;
using System.IO;
using Android.Runtime;

namespace Android.Media
{
    public enum AudioSource { Default = 0, Mic = 1, Camcorder = 5, VoiceRecognition = 6, Unprocessed = 9 }
    public enum AudioEncoder { Default = 0, Aac = 3 }
    public enum VideoSource { Default = 0, Camera = 1 }
    public enum VideoEncoder { Default = 0, H264 = 2 }
    public enum OutputFormat { Default = 0, Mpeg4 = 2 }
    public enum CamcorderQuality { Q480p = 4, Q720p = 5, Q1080p = 6 }
    public enum MediaRecorderInfo { Unknown = 1, MaxDurationReached = 800, MaxFilesizeReached = 801 }
    public enum Orientation { Undefined = 0, Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

    public class AudioManager : Java.Lang.Object
    {
        public const string PropertySupportAudioSourceUnprocessed = "android.media.property.SUPPORT_AUDIO_SOURCE_UNPROCESSED";

        /// <summary>No audio property is reported by this device.</summary>
        public string GetProperty(string key)
        {
            return null;
        }
    }

    public class CamcorderProfile : Java.Lang.Object
    {
        CamcorderProfile(CamcorderQuality quality)
        {
            Quality = quality;
            VideoFrameHeight = quality == CamcorderQuality.Q1080p ? 1080 : quality == CamcorderQuality.Q720p ? 720 : 480;
            // For Q480p this gives 480 * 16 / 9 = 853 wide, while Android's 480p profile is 720 by
            // 480; 720p and 1080p come out at 1280 and 1920, as on Android. Bitrates, codecs and
            // format stay at zero or Default.
            VideoFrameWidth = VideoFrameHeight * 16 / 9;
        }

        public CamcorderQuality Quality { get; private set; }
        public int AudioBitRate { get; set; }
        public int AudioChannels { get; set; }
        public AudioEncoder AudioCodec { get; set; }
        public int AudioSampleRate { get; set; }
        public OutputFormat FileFormat { get; set; }
        public int VideoBitRate { get; set; }
        public VideoEncoder VideoCodec { get; set; }
        public int VideoFrameWidth { get; set; }
        public int VideoFrameHeight { get; set; }

        public static CamcorderProfile Get(CamcorderQuality quality)
        {
            return new CamcorderProfile(quality);
        }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly int orientation = -1;

        public ExifInterface(string filename)
        {
            var b = File.ReadAllBytes(filename);
            // APP1 "Exif\0\0" then a TIFF header; tag 0x0112 holds the orientation.
            for (var i = 2; i + 10 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            {
                if (b[i + 1] != 0xE1 || b[i + 4] != 'E' || b[i + 5] != 'x')
                {
                    continue;
                }
                var t = i + 10;
                var le = b[t] == 'I';
                Func<int, int> u16 = p => le ? b[p] | b[p + 1] << 8 : b[p] << 8 | b[p + 1];
                Func<int, int> u32 = p => le ? u16(p) | u16(p + 2) << 16 : u16(p) << 16 | u16(p + 2);
                var ifd = t + u32(t + 4);
                var count = u16(ifd);
                for (var e = 0; e < count; e++)
                {
                    var entry = ifd + 2 + e * 12;
                    if (u16(entry) == 0x0112)
                    {
                        orientation = u16(entry + 8);
                    }
                }
                break;
            }
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Only the orientation tag is read, so any other tag gives defaultValue, where Android
            // returns the tag's stored value.
            return tag == TagOrientation && orientation >= 0 ? orientation : defaultValue;
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        IOnPreparedListener prepared;
        string source;

        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }
        public int CurrentPosition { get; private set; }
        public int Duration { get; private set; }

        public void SetDataSource(Java.IO.FileDescriptor fd) { source = fd.Path; }
        public void SetDataSource(string path) { source = path; }
        public void SetOnPreparedListener(IOnPreparedListener listener) { prepared = listener; }

        public void Prepare()
        {
            if (source == null)
            {
                throw new Java.Lang.IllegalStateException("no data source");
            }
            Duration = 0;
            if (prepared != null)
            {
                prepared.OnPrepared(this);
            }
        }

        /// <summary>Zero-length media: playing completes at once.</summary>
        public void Start()
        {
            // No state is checked, though Android throws IllegalStateException when Start is
            // called before the player is prepared; Completion is raised before Start returns, not
            // later through the player's event loop.
            IsPlaying = false;
            var completion = Completion;
            if (completion != null)
            {
                completion(this, EventArgs.Empty);
            }
        }

        public void Stop() { IsPlaying = false; }
        public void SeekTo(int msec) { CurrentPosition = Math.Max(0, Math.Min(msec, Duration)); }

        public void Reset()
        {
            IsPlaying = false;
            source = null;
            CurrentPosition = 0;
            Duration = 0;
        }

        public void Release() { Reset(); }

        public interface IOnPreparedListener : IJavaObject
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IMediaPlayerControl : IJavaObject
        {
            int CurrentPosition { get; }
            int Duration { get; }
            bool IsPlaying { get; }
        }
    }

    public class MediaRecorder : Java.Lang.Object
    {
        string output;
        bool prepared;
        bool started;

        public AudioSource AudioSourceSet { get; private set; }
        public int MaxDuration { get; private set; }
        public IOnInfoListener InfoListener { get; private set; }

        public void SetAudioSource(AudioSource source) { AudioSourceSet = source; }
        /// <summary>
        /// These setters keep nothing and none checks call order; Android throws
        /// IllegalStateException for one called in the wrong state, such as an encoder set before
        /// the output format.
        /// </summary>
        public void SetVideoSource(VideoSource source) { }
        public void SetOutputFormat(OutputFormat format) { }
        public void SetAudioEncoder(AudioEncoder encoder) { }
        public void SetAudioChannels(int channels) { }
        public void SetAudioEncodingBitRate(int bitRate) { }
        public void SetAudioSamplingRate(int rate) { }
        public void SetProfile(CamcorderProfile profile) { }
        public void SetCamera(Android.Hardware.Camera camera) { }
        public void SetOrientationHint(int degrees) { }
        public void SetPreviewDisplay(Android.Views.Surface surface) { }
        public void SetOutputFile(string path) { output = path; }
        public void SetMaxDuration(int maxDurationMs) { MaxDuration = maxDurationMs; }
        public void SetOnInfoListener(IOnInfoListener listener) { InfoListener = listener; }

        public void Prepare()
        {
            if (output == null)
            {
                throw new Java.Lang.IllegalStateException("No output file set");
            }
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("start called in an invalid state");
            }
            started = true;
        }

        /// <summary>Nothing was captured (no microphone), so stopping fails as Android's does when no data was recorded.</summary>
        public void Stop()
        {
            var wasStarted = started;
            started = false;
            prepared = false;
            if (!wasStarted)
            {
                throw new Java.Lang.IllegalStateException("stop called in an invalid state");
            }
            throw new Java.Lang.RuntimeException("stop failed: no data recorded");
        }

        public void Reset()
        {
            started = false;
            prepared = false;
            output = null;
        }

        public void Release() { Reset(); }

        public interface IOnInfoListener : IJavaObject
        {
            void OnInfo(MediaRecorder mr, [GeneratedEnum] MediaRecorderInfo what, int extra);
        }
    }
}
