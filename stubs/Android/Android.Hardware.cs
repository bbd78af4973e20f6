// Stands in for Android.Hardware (Mono.Android): the camera API of a device that has no camera.
using System.Collections.Generic;

namespace Android.Hardware
{
    public class Camera : Java.Lang.Object
    {
        Parameters parameters = new Parameters();

        Camera()
        {
        }

        /// <summary>This device has no back-facing camera, so, as on Android, there is none to open.</summary>
        public static Camera Open()
        {
            return null;
        }

        public int DisplayOrientation { get; private set; }
        public bool IsLocked { get; private set; } = true;

        public Parameters GetParameters() { return parameters; }
        public void SetParameters(Parameters p) { parameters = p; }
        public void SetDisplayOrientation(int degrees) { DisplayOrientation = degrees; }
        public void Lock() { IsLocked = true; }
        public void Unlock() { IsLocked = false; }
        public void Release() { IsLocked = true; }

        public class Parameters : Java.Lang.Object
        {
            public string FocusMode { get; set; }
            public IList<string> SupportedFocusModes { get; } = new List<string>();
        }
    }
}
