/*
 * Keeps a crash log in the app's personal folder and lets the user send it on. LogException writes
 * one timestamped report there after asking for storage permission. ExportLogs later moves that
 * file to the root of external storage and opens a share chooser for it. Both methods are async
 * void, so callers cannot await them or see their exceptions.
 */
using Ralvitra.AppResources;
using Ralvitra.Services.ExceptionLogging;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;

using Android.Content;
using Android.OS;
using Android.Util;
using Prism.Logging;

namespace Ralvitra.Droid.Services.ExceptionLogging
{
    public class AndroidExceptionLogger : IExceptionLogger
    {
        public async void ExportLogs()
        {
            var docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            string errorFilePath = Path.Combine(docsFolder, AppConfiguration.CrashLogsFileName);

            // Storage permission is checked first and requested only if it is not yet granted; if
            // it is still refused, nothing is exported.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage }))[Permission.Storage];
            }

            if (status == PermissionStatus.Granted)
            {
                var imageUris = new List<IParcelable>();
                var intent = new Intent(Intent.ActionSendMultiple);
                intent.PutExtra(Intent.ExtraSubject, "Ralvitra Database");
                intent.SetType("plain/text");

                var path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, AppConfiguration.CrashLogsFileName);

                // Nothing to export if no crash log exists yet; async void means an exception
                // would not be returned to a caller.
                if (!File.Exists(errorFilePath))
                {
                    return;
                }

                var bytes = File.ReadAllBytes(errorFilePath);
                // The log is copied out before the original is deleted, so the next LogException
                // starts a fresh file.
                File.WriteAllBytes(path, bytes);

                File.Delete(errorFilePath);

                var file = new Java.IO.File(path);
                // The file URI goes into the stream extra of a send-multiple intent, which takes a
                // list; here the list holds this one file.
                var uri = Android.Net.Uri.FromFile(file);

                imageUris.Add(uri);

                intent.PutParcelableArrayListExtra(Intent.ExtraStream, imageUris);
                CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, "Send mail..."));
            }
        }

        public async void LogException(Exception e)
        {
            // Every failure, including a refused permission request, is swallowed so that logging
            // a crash never raises a new exception.
            try
            {
                var docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                string errorFilePath = Path.Combine(docsFolder, AppConfiguration.CrashLogsFileName);
                // The {1} slot formats the exception with its ToString, which includes its type,
                // message and stack trace.
                var errorMessage = string.Format("Time: {0}\r\nError: Unhandled Exception\r\n{1}",
                    DateTime.Now, e);

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage }))[Permission.Storage];
                }

                if (status == PermissionStatus.Granted)
                {
                    if (!File.Exists(errorFilePath))
                    {
                        File.Create(errorFilePath).Dispose();
                    }

                    // WriteAllText replaces the previous contents, so the file holds only the most
                    // recent report.
                    File.WriteAllText(errorFilePath, errorMessage);
                    Log.Error("Crash Report", errorMessage);
                }
            }
            catch
            {
            }
        }
    }
}
