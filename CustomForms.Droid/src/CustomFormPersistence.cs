/*
 * Stores one JSON object per form in the app's private files directory and keeps the last complete
 * copy readable even if a save is interrupted. Save writes to a sibling temp file whose name adds
 * a trailing tilde, then renames it over the main file. Read looks at that temp file first. A
 * leftover that parses as JSON is promoted to the main file, and one that doesn't is deleted. Then
 * the main file is read. Delete removes both files.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Java.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using File = Java.IO.File;
using Object = Java.Lang.Object;

namespace CustomForms.Droid
{
    internal class CustomFormPersistence
    {
        private ContextWrapper Context { get; set; }
        private string Filename { get; set; }
        private string TempFilename { get; set; }

        public CustomFormPersistence(ContextWrapper context, string filename)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }

            this.Context = context;
            this.Filename = filename;
            // For "form.json" the temp file is "form.json~"; both live under Context.FilesDir.
            this.TempFilename = filename + "~";
        }

        internal void Save(JObject content)
        {
            File file = new File(Context.FilesDir, TempFilename);
            using (var writer = new StreamWriter(file.AbsolutePath, false, System.Text.Encoding.UTF8, 1024 * 512))
            using (var jsonWriter = new Newtonsoft.Json.JsonTextWriter(writer)
            {
                Formatting = Formatting.None,
            })
            {
                content.WriteTo(jsonWriter);
            }

            // The rename happens only after the writers are disposed, so the main file is replaced
            // only by fully flushed content.
            TempToOriginal();
        }

        private void TempToOriginal()
        {
            File tempFile = new File(Context.FilesDir, TempFilename);
            File originalFile = new File(Context.FilesDir, Filename);

            // Rename Temp File for original
            tempFile.RenameTo(originalFile);
        }

        internal JObject Read()
        {
            string json = Read(TempFilename);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Parsed only to check that the temp file is complete; the result is discarded
                    // and the main file is read below.
                    JObject.Parse(json);

                    TempToOriginal();
                }
                catch (JsonReaderException)
                {
                    // is partial file delete it
                    Context.DeleteFile(TempFilename);
                }
            }

            string content = Read(Filename);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            return JObject.Parse(content);
        }

        /// <summary>
        /// Returns null when the file is missing or when any exception occurs while reading, so
        /// callers treat unreadable and absent files alike.
        /// </summary>
        private string Read(string filename)
        {
            if (!FileExists(filename))
            {
                return null;
            }

            string json;
            try
            {
                using (StreamReader reader = new StreamReader(Context.OpenFileInput(filename)))
                {
                    json = reader.ReadToEnd();
                }
            }
            catch (System.Exception)
            {
                return null;
            }

            return json;
        }

        private bool FileExists(string filename)
        {
            File file = new File(Context.FilesDir, filename);
            return file.Exists();
        }

        internal void Delete()
        {
            Context.DeleteFile(TempFilename);
            Context.DeleteFile(Filename);
        }
    }
}
