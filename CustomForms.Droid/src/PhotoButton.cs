/*
 * Shows a photo thumbnail above a black-text button and turns a camera capture into a JPEG Base64
 * string. A tap asks the hosting CustomForm for camera and storage permissions, creates a temp
 * file in the external cache and starts the camera app with that file as output. When the form
 * reports a successful capture, the file is loaded with its EXIF rotation applied and scaled so
 * its shorter side equals Resolution. It is then encoded at Quality, shown as a thumbnail and
 * announced through PhotoTaken. Loading is retried when the file is not ready, and imageLoadTrials
 * blocks new taps meanwhile; Context must be a CustomForm.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Widget;
using Java.IO;
using Java.Lang;
using CustomForms.Droid.Events;
using static Android.Provider.MediaStore;
using System;
using CustomForms.Droid.Extensions;
using Android.Views;
using Android.Support.V4.Content;
using Resource = CustomForms.Droid.Resource;

namespace CustomForms.Droid
{
    public class PhotoButton : LinearLayout
    {
        /// <summary>
        /// Loading is attempted at most five times, 100 ms apart: a first try plus up to four
        /// delayed retries, then the counter is reset.
        /// </summary>
        private const int MaxLoadTrials = 5;
        private const long RetrialDelay = 100;
        private const int ThumbnailSizeDp = 250;
        public event EventHandler PhotoTaken
        {
            add
            {
                lock (PhotoTakenEvent)
                {
                    PhotoTakenEvent += value;
                }
            }
            remove
            {
                lock (PhotoTakenEvent)
                {
                    PhotoTakenEvent -= value;
                }
            }
        }
        /// <summary>
        /// Starts with an empty delegate, so raising it works with no subscribers.
        /// </summary>
        protected event EventHandler PhotoTakenEvent = delegate { };
        private BlackTextButton Button { get; set; }
        private File imageFile;
        private int imageLoadTrials;
        private int thumbnailSize;
        protected CustomForm CustomForm => Context as CustomForm;
        public string Base64 { get; private set; }
        public int Resolution { get; set; }
        public int Quality { get; set; }
        public Android.Net.Uri ImageUri { get; private set; }
        /// <summary>
        /// Passed as the shorter-side target, so 480 turns a 3000x4000 portrait photo into a
        /// 480x640 bitmap.
        /// </summary>
        private int ImageHeight => Resolution;

        /// <summary>
        /// True when either permission is still missing; ShowCamera then stops and waits for the
        /// permissions callback.
        /// </summary>
        protected bool HasOsPermissions =>
            !CustomForm.HasPermission(Manifest.Permission.Camera) ||
            !CustomForm.HasPermission(Manifest.Permission.WriteExternalStorage);

        public PhotoButton(Context context, string label) : base(context)
        {
            Resolution = 480;
            Quality = 75;
            Orientation = Orientation.Vertical;

            Button = new BlackTextButton(context)
            {
                Text = label
            };

            // Added first so that later code can reach it as child 0.
            var image = new ImageView(context);
            image.SetBackgroundColor(Color.Argb(255, 224, 224, 224));
            image.SetScaleType(ImageView.ScaleType.FitCenter);

            AddView(image);

            AddView(Button);
        }

        public PhotoButton(Context context, string label, string base64Content)
            : this(context, label)
        {
            // An empty string leaves Base64 null, so no thumbnail is decoded on attach.
            if (!string.IsNullOrEmpty(base64Content))
            {
                Base64 = base64Content;
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Computed on attach from the screen density: 250 dp at density 2 is 500 px, and a
            // 1000x500 photo then fits as 500x250.
            thumbnailSize = BitmapHelpers.DpToPx(ThumbnailSizeDp);

            if (!string.IsNullOrEmpty(Base64))
            {
                using (var bitmap = BitmapHelpers.FromBase64(Base64))
                using (var newBitmap = BitmapHelpers.Resize(bitmap, thumbnailSize))
                {
                    var imageView = GetChildAt(0) as ImageView;
                    imageView.SetImageBitmap(newBitmap);
                }
            }
            // Subscribed on attach and removed on detach, so each attachment adds exactly one
            // handler.
            Button.Click += ShowCamera;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            var imageView = GetChildAt(0) as ImageView;
            // Drops the thumbnail when the view leaves the window.
            imageView.SetImageBitmap(null);
            Button.Click -= ShowCamera;
            CustomForm.OnPermissionsResult -= OnRequestPermissionsResult;
        }

        private void ShowCamera(object sender, EventArgs args)
        {
            // Subscribed before asking, so a later grant can re-enter ShowCamera; the handler
            // removes itself after one result.
            CustomForm.OnPermissionsResult += OnRequestPermissionsResult;
            CustomForm
                .NeedRequestAppPermissions(
                    Manifest.Permission.Camera,
                    Manifest.Permission.WriteExternalStorage);
            if (HasOsPermissions)
                return;

            var layout = (sender as Button).Parent as PhotoButton;

            // A positive count means a delayed load is still pending.
            if (imageLoadTrials > 0)
            {
                //ignore repeated calls while retrying to load the image from the file
                return;
            }

            // The temp file is kept until a load succeeds, so a repeated capture reuses it and its
            // URI. Before Android N a file URI is passed; from N on, a FileProvider URI whose
            // authority is the package name plus ".provider" is used.
            if (imageFile == null)
            {
                if (CreateTempFile(Context))
                {
                    if (Build.VERSION.SdkInt < BuildVersionCodes.N)
                        ImageUri = Android.Net.Uri.FromFile(imageFile);
                    else
                        ImageUri = FileProvider.GetUriForFile(
                            Context,
                            Context.ApplicationContext.PackageName + ".provider",
                            imageFile);
                }
                else
                {
                    return;
                }
            }

            var intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, layout.ImageUri);

            // Returns without doing anything when no app can handle the capture intent.
            var availableAppsToHandle = intent.ResolveActivity(Application.Context.PackageManager);
            if (availableAppsToHandle == null)
            {
                return;
            }

            var activity = Context as CustomForm;
            // Removed again in SetImage or ContextPhotoDismissed once a camera result arrives.
            activity.ActivityResultReceived += HandleActivityResult;
            activity.StartActivityForResult(intent, CustomForm.REQUEST_CAMERA);
        }

        private bool CreateTempFile(Context context)
        {
            try
            {
                // An IOException or SecurityException makes this return false, and ShowCamera then
                // gives up.
                imageFile = File.CreateTempFile("galmetra_cfmedia", ".jpg", context.ExternalCacheDir);
                if (imageFile != null) return true;
            }
            catch (IOException)
            {
            }
            catch (SecurityException)
            {
            }
            return false;
        }

        private void ClearTempFile()
        {
            if (imageFile != null)
            {
                imageFile.Delete();
                imageFile.Dispose();
                imageFile = null;
            }
        }

        private void HandleActivityResult(object sender, ActivityResultEventArgs e)
        {
            var form = sender as CustomForm;

            // Results with other request codes are ignored and leave this handler subscribed.
            if (e.RequestCode == CustomForm.REQUEST_CAMERA)
            {
                if ((int)e.ResultCode == (int)Result.Ok)
                {
                    SetImage(form);
                    // After a successful capture the form revalidates its current page.
                    form.ValidateCurrentPage();
                    return;
                }
                else
                {
                    ContextPhotoDismissed(form);
                }
            }
        }

        private void ContextPhotoDismissed(CustomForm form)
        {
            if (form != null)
            {
                // Needed because ActivityResult is being emmited for two different Fragments
                form.ActivityResultReceived -= HandleActivityResult;
            }
        }

        private void OnRequestPermissionsResult(object sender, PermissionsResultArgs args)
        {
            if (args.GrantedAll)
                ShowCamera(Button, EventArgs.Empty);

            CustomForm.OnPermissionsResult -= OnRequestPermissionsResult;

        }

        public void SetImage(CustomForm form)
        {
            try
            {
                if (form != null && imageFile != null)
                {
                    // If running on Android 4.4 (KitKat) or newer, we need to rescan the file,
                    // because Android 4.4+ do not allow retrieving an image from a shared
                    // folder, meaning media scanning must be done in order to make the image
                    // available
                    if (imageFile.Exists() && imageFile.Length() > 0)
                    {
                        var mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                        mediaScanIntent.SetData(ImageUri);
                        form.SendBroadcast(mediaScanIntent);
                    }

                    // Runs even when the file is still empty, because ResizeAndSet schedules its
                    // own retries.
                    ResizeAndSet();
                }
            }
            catch (System.ObjectDisposedException)
            {
                // Made during Android validations
            }
            finally
            {
                if (form != null)
                {
                    // Needed because ActivityResult is being emmited for two different Fragments
                    form.ActivityResultReceived -= HandleActivityResult;
                }
            }
        }

        private void ResizeAndSet()
        {
            if (imageFile == null)
            {
                imageLoadTrials = 0;
                return;
            }

            var success = false;
            // Counted before the attempt so that ShowCamera sees a load in progress.
            imageLoadTrials++;
            try
            {
                if (imageFile.Exists() && imageFile.Length() > 0)
                {
                    // Base64 holds the Resolution-sized JPEG. The thumbnail is made from the same
                    // bitmap, and both bitmaps are disposed afterwards.
                    using (var bitmap = BitmapHelpers.LoadAndResizeBitmap(imageFile.Path, ImageHeight))
                    {
                        Base64 = BitmapHelpers.ToBase64(bitmap, Quality);

                        using (var newBitmap = BitmapHelpers.Resize(bitmap, thumbnailSize))
                        {
                            var imgView = GetChildAt(0) as ImageView;
                            imgView.SetImageBitmap(newBitmap);
                        }

                        imageLoadTrials = 0;
                        success = true;
                    }

                    // The temp file is deleted only after a successful load, so the next capture
                    // gets a new file.
                    ClearTempFile();
                }
                else
                {
                    if (imageLoadTrials < MaxLoadTrials)
                    {
                        RetryLoading();
                    }
                    else
                    {
                        imageLoadTrials = 0;
                    }
                }
            }
            catch (BitmapEmptyException)
            {
                if (imageLoadTrials < MaxLoadTrials)
                {
                    RetryLoading();
                }
                else
                {
                    imageLoadTrials = 0;
                }
            }
            catch (OutOfMemoryError)
            {
                Toast.MakeText(Context, Resource.String.not_enough_memory, ToastLength.Long).Show();
                imageLoadTrials = 0;
            }
            catch (System.Exception)
            {
                imageLoadTrials = 0;
            }

            // Raised only on success, after the counter has been reset.
            if (success && PhotoTakenEvent != null)
            {
                PhotoTakenEvent(this, new EventArgs());
            }
        }

        private void RetryLoading()
        {
            using (var handler = new Handler(Looper.MainLooper))
            {
                // The retry runs on the main thread after RetrialDelay milliseconds and re-enters
                // this method, which increments the counter again.
                handler.PostDelayed(() => ResizeAndSet(), RetrialDelay);
            }
        }
    }
}
