/*
 * Performs file operations on project data once storage access is granted. It can delete all
 * project and private files, export every project or a single one as a zip archive through the
 * document-share service, and build the public folder path of the last opened project. Each of the
 * three file operations checks the storage permission, asks for it if it is not granted, and
 * returns false without acting if it is still refused. Exceptions are reported to App Center and
 * also turn into a false result.
 */
using Ralvitra.AppResources;
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Ralvitra.Model.App;
using Ralvitra.Model.Project;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DeviceBluetoothLe.Device;
using Ralvitra.Services.FileSharing;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AppCenter.Crashes;
using System.Linq;
using System.Threading.Tasks;

namespace Ralvitra.ViewModels.Common
{
    public class ProjectUtils
    {
        /// <summary>
        /// Gathers the file paths of every project plus the private files and deletes each one. It
        /// returns true only when permission is granted and every deletion finishes without an
        /// exception. Files deleted before a failure stay deleted.
        /// </summary>
        public static async Task<bool> CleanupProjects(IModelProvider modelProvider)
        {
            bool exportStorageState = false;
            // The request runs only when the check fails, so an already granted permission shows
            // no prompt. The outcome is read from the dictionary the request returns.
            var storageState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storageState != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                storageState = results[Permission.Storage];
            }
            if (storageState == PermissionStatus.Granted)
            {
                try
                {
                    IQueryable<Model.Project.Project> projects = await modelProvider.GetRalvitraProjects();

                    List<string> projectFiles = new List<string>();
                    // A null project query skips straight to the private files, which are deleted
                    // in either case.
                    if (projects != null)
                    {
                        foreach (var proj in projects)
                        {
                            List<string> files = await modelProvider.GetProjectFiles(proj.RalvitraProjectId);
                            projectFiles.AddRange(files);
                        }
                    }
                    List<string> privateFiles = await modelProvider.GetPrivateFiles();
                    projectFiles.AddRange(privateFiles);
                    foreach (var filePath in projectFiles)
                    {
                        File.Delete(filePath);
                    }
                    exportStorageState = true;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    exportStorageState = false;
                }
            }
            return exportStorageState;
        }
        /// <summary>
        /// Builds one (project name, file list) pair per project and passes them all to
        /// ExportFilesAsArchive as one archive. It returns false when there are no projects; a
        /// project with no files still adds a pair with an empty list.
        /// </summary>
        public static async Task<bool> ExportProjects(IModelProvider modelProvider, IDocumentShare documentShareService)
        {
            bool exportStorageState = false;

            var storageState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storageState != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                storageState = results[Permission.Storage];
            }
            if (storageState == PermissionStatus.Granted)
            {
                try
                {
                    IQueryable<Model.Project.Project> projects = await modelProvider.GetRalvitraProjects();
                    
                    List<Tuple<string, List<string>>> projectFiles = new List<Tuple<string, List<string>>>();
                    List<Tuple<string, string>> overwrideNames = new List<Tuple<string, string>>();
                    // The name uses the local time in 24-hour form followed by the culture's AM/PM
                    // designator, so 14:05 appears as "14-05-PM" in an English culture.
                    string archiveName = $"Projects Backup {DateTime.Now:yyyy-MM-dd_HH-mm-tt}.zip";
                    
                    foreach (var project in projects)
                    {
                        string flName = project.Name;
                        List<string> xFiles = await modelProvider.GetProjectFiles(project.RalvitraProjectId);
                        projectFiles.Add(new Tuple<string, List<string>>(flName, xFiles));                       
                    }
                    if (projectFiles.Any())
                    {
                        await documentShareService.ExportFilesAsArchive(archiveName, projectFiles, overwrideNames);
                        exportStorageState = true;
                    }

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    exportStorageState = false;
                }
            }
            return exportStorageState;
        }
        /// <summary>
        /// Exports one project's files as an archive named after the project, and returns false
        /// when the project has no files. This overload takes the file list before the archive
        /// name. A null project throws on the name lookup and ends as false through the catch.
        /// </summary>
        public static async Task<bool> ExportProject(int projectId, IModelProvider modelProvider, IDocumentShare documentShareService)
        {
            bool exportStorageState = false;
            var storageState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storageState != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                storageState = results[Permission.Storage];
            }
            if (storageState == PermissionStatus.Granted)
            {
                try
                {
                    var projectData = await modelProvider.GetRalvitraProject(projectId);
                    List<string> projectFiles = await modelProvider.GetProjectFiles(projectId);
                    List<Tuple<string, string>> overwrideNames = new List<Tuple<string, string>>();
                    string archiveName = $"{projectData.Name} {DateTime.Now:yyyy-MM-dd_HH-mm-tt}.zip";
                    if (projectFiles.Any())
                    {
                        await documentShareService.ExportFilesAsArchive(projectFiles, archiveName, overwrideNames);
                        exportStorageState = true;
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    exportStorageState = false;
                }
            }
            return exportStorageState;
        }
        /// <summary>
        /// Takes the last opened project id, or 0 when none is stored, and formats the
        /// SqlPublicDatabaseFolder template with it. That folder is then combined with the user's
        /// documents folder; for example, project 7 yields the template filled with 7 under the
        /// documents path.
        /// </summary>
        public static async Task<string> ProjectFolder(IModelProvider modelProvider)
        {
            var setting = await modelProvider.GetApplicationSettings();
            int projectId = setting.LastProjectId ?? 0;
            string pubDocFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string sqlDbFolder = String.Format(AppConfiguration.SqlPublicDatabaseFolder, projectId);
            string strPath = Path.Combine(pubDocFolder, sqlDbFolder);
            return strPath;
        }
    }
}
