/*
 * Builds zip archives of local files in memory and saves them to the device's Downloads folder,
 * reporting the outcome in a Snackbar on the current activity. Both ExportFilesAsArchive overloads
 * follow the same path. They get storage permission, compress on a thread-pool task into a
 * MemoryStream, copy that stream to a file named archiveName, then inspect the task's status to
 * show a message and return true or false. The first overload names each entry by the file's own
 * name or its override. The second puts each group of files under a folder name. The two
 * document-viewing methods have empty bodies.
 */
using ICSharpCode.SharpZipLib.Zip;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Logging;
using Plugin.CurrentActivity;
using Android.OS;
using Android.Support.Design.Widget;

using Ralvitra.Services.FileSharing;

namespace Ralvitra.Droid.Services.FileSharing
{
    public class AndroidDocumentShare : IDocumentShare
    {
        private ILoggerFacade logger;

        public AndroidDocumentShare(ILoggerFacade logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// fileNameOverrides pairs a full source path (Item1) with the entry name to use for it
        /// (Item2); paths without a pair keep their own file name.
        /// </summary>
        public async Task<bool> ExportFilesAsArchive(List<string> filePaths, string archiveName, List<Tuple<string, string>> fileNameOverrides = null)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {

                status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage }))[Permission.Storage];
            }

            if (status == PermissionStatus.Granted)
            {
                // An empty list skips straight to the final false, without writing an archive or
                // showing a message.
                if (filePaths.Any())
                {
                    // StartNew with an async lambda yields a task of a task; awaiting it here
                    // hands back the inner task, which stands for the whole compress-and-save work
                    // including the final copy.
                    var task = await Task.Factory.StartNew(async () =>
                    {
                        using (MemoryStream zipStream = new MemoryStream())
                        {
                            using (ZipOutputStream archive = new ZipOutputStream(zipStream))
                            {
                                // Zip64 extensions are turned off, and compression level 6 is used
                                // on SharpZipLib's scale of 0 (store) to 9 (best).
                                archive.UseZip64 = UseZip64.Off;
                                archive.SetLevel(6);

                                foreach (string file in filePaths)
                                {
                                    var fileToArchive = System.IO.File.Open(file, FileMode.Open);

                                    var fileName = Path.GetFileName(file);
                                    if (fileNameOverrides != null)
                                    {
                                        // The override is found by exact string comparison with
                                        // the path as passed in, so a differently written path to
                                        // the same file will not match.
                                        var fileNameOverride = fileNameOverrides.FirstOrDefault(r => r.Item1 == file);
                                        if (fileNameOverride != null)
                                        {
                                            fileName = fileNameOverride.Item2;
                                        }
                                    }
                                    var zipEntry = new ZipEntry(fileName);
                                    archive.PutNextEntry(zipEntry);

                                    // The file's bytes go into the open entry, and the entry is
                                    // closed before the source file is released and the next entry
                                    // begins.
                                    fileToArchive.CopyTo(archive);
                                    archive.CloseEntry();
                                    fileToArchive.Close();
                                }

                                // With IsStreamOwner false, disposing the ZipOutputStream leaves
                                // the MemoryStream open for the copy below; Finish writes the
                                // central directory that makes the archive readable.
                                archive.IsStreamOwner = false;
                                archive.Flush();
                                archive.Finish();
                            }

                            string downloadPath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
                            // GetDirectoryName returns null only for a root path, so this holds
                            // for the usual Downloads path under external storage.
                            if (Path.GetDirectoryName(downloadPath) != null)
                            {
                                // File.Create overwrites any existing file with the same archive
                                // name.
                                using (FileStream downloadFile = File.Create(System.IO.Path.Combine(downloadPath, archiveName)))
                                {
                                    // The zip stream is rewound to its start, because writing left
                                    // its position at the end.
                                    zipStream.Position = 0;
                                    await zipStream.CopyToAsync(downloadFile);
                                }
                            }
                        }
                    });

                    // WhenAny never throws the task's own exception, so a failure inside the
                    // lambda shows up as a Faulted status below instead of propagating from this
                    // await.
                    await Task.WhenAny(task);

                    // The inner task has finished here, so its status reflects whether the file
                    // was fully written.
                    if (task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.WaitingForActivation)
                    {
                        Snackbar.Make(
                            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content),
                            "Export Complete",
                            Snackbar.LengthShort)
                            .Show();
                        return true;
                    }
                    else if (task.Status == TaskStatus.Faulted)
                    {
                        Snackbar.Make(
                            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content),
                            "Export Failed",
                            Snackbar.LengthShort)
                            .Show();
                        return false;
                    }
                }
            }

            // Reached when storage permission is refused, the list is empty, or the task ended in
            // a state neither branch handles; no Snackbar is shown in these cases.
            return false;
        }

        /// <summary>
        /// Each folders tuple gives a folder name (Item1) and the files to store under it (Item2);
        /// overrides work as in the other overload.
        /// </summary>
        public async Task<bool> ExportFilesAsArchive(string archiveName, List<Tuple<string, List<string>>> folders, List<Tuple<string, string>> fileNameOverrides = null)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage }))[Permission.Storage];
            }

            if (status == PermissionStatus.Granted)
            {
                // An empty folders list returns false without building an archive; a folder with
                // no files adds no entries.
                if (folders.Any())
                {
                    var task = await Task.Factory.StartNew(async () =>
                    {
                        using (MemoryStream zipStream = new MemoryStream())
                        {
                            using (ZipOutputStream archive = new ZipOutputStream(zipStream))
                            {
                                archive.UseZip64 = UseZip64.Off;
                                archive.SetLevel(6);

                                foreach (var folder in folders)
                                {
                                    var folderName = folder.Item1;

                                    foreach (string file in folder.Item2)
                                    {
                                        var fileToArchive = System.IO.File.Open(file, FileMode.Open);

                                        var fileName = Path.GetFileName(file);
                                        if (fileNameOverrides != null)
                                        {
                                            var fileNameOverride = fileNameOverrides.FirstOrDefault(r => r.Item1 == file);
                                            if (fileNameOverride != null)
                                            {
                                                fileName = fileNameOverride.Item2;
                                            }
                                        }

                                        // Entry names use a forward slash, the zip path separator,
                                        // so folder "Logs" and file "a.txt" give the entry
                                        // "Logs/a.txt".
                                        var zipEntry = new ZipEntry(folderName + "/" + fileName);
                                        archive.PutNextEntry(zipEntry);

                                        fileToArchive.CopyTo(archive);
                                        archive.CloseEntry();
                                        fileToArchive.Close();
                                    }
                                }

                                archive.IsStreamOwner = false;
                                archive.Flush();
                                archive.Finish();
                            }

                            string downloadPath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads);
                            if (Path.GetDirectoryName(downloadPath) != null)
                            {
                                using (FileStream downloadFile = File.Create(System.IO.Path.Combine(downloadPath, archiveName)))
                                {
                                    zipStream.Position = 0;
                                    await zipStream.CopyToAsync(downloadFile);
                                }
                            }
                        }
                    });

                    await Task.WhenAny(task);

                    // Status handling matches the single-list overload: Faulted shows "Export
                    // Failed" and returns false.
                    if (task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.WaitingForActivation)
                    {
                        Snackbar.Make(
                            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content),
                            "Export Complete",
                            Snackbar.LengthShort)
                            .Show();
                        return true;
                    }
                    else if (task.Status == TaskStatus.Faulted)
                    {
                        Snackbar.Make(
                            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content),
                            "Export Failed",
                            Snackbar.LengthShort)
                            .Show();
                        return false;
                    }
                }
            }

            return false;
        }

        public void ShowDocumentFile(string filePath, string mimeType)
        {
        }

        public void ShowDocumentFiles(List<string> filePaths, string mimeType)
        {
        }
    }
}
