/*
 * Shows the photos attached to one location and lets the user take new ones. The location arrives
 * as the "Location" navigation parameter. OnPageLoad refills Files and HasData from the model
 * provider on navigation and whenever the tab becomes active. Taking a picture checks camera
 * permission and then storage permission, then captures a photo. It stores a full copy under a
 * GUID name in the project folder, along with 98 by 98 thumbnail bytes, and saves a matching
 * record. Tapping a row opens the image page, or, if the file is gone from disk, drops the record
 * from both the list and the store.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.ImageResize;
using Ralvitra.ViewModels.Base;
using Ralvitra.ViewModels.Common;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Ralvitra.ViewModels.Location
{
    public class LocationImagesPageViewModel : BaseTabbedPageViewModel, ILocationImagesPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        private readonly IImageResizer iresizer;

        /// <summary>
        /// Set while the capture flow runs. The take-picture command's CanExecute reads it through
        /// TakingAPicture, so a second tap cannot start a parallel capture.
        /// </summary>
        private bool takingaPicture;
        private bool loadingPicture;
        private bool hasData;
        private RalvitraLocation location;
        private ObservableCollection<RalvitraLocationFile> files;
        /// <summary>
        /// Guards OnPageLoad against overlapping calls from navigation and tab activation. A call
        /// made while a load is still awaiting returns without querying.
        /// </summary>
        private bool loading;

        public LocationImagesPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IModelProvider modelProvider,
            IImageResizer iresizer)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.iresizer = iresizer;
            // The predicate is re-read only when RaiseCanExecuteChanged is called, which is why
            // every change to TakingAPicture is followed by that call.
            TakeAPictureCommand = new DelegateCommand(TakingAPictureTapped, () => !TakingAPicture);
            ListItemTapepdCommand = new DelegateCommand<RalvitraLocationFile>(ItemTapped);

            // Starts empty so bindings have a list before the first load. OnPageLoad later assigns
            // a whole new collection rather than filling this one.
            Files = new ObservableCollection<RalvitraLocationFile>();

            // Both handlers run on every active-state change. Only the first one does work: it
            // loads data, and only when the tab has just become active.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;
        }

        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive)
                return;
            await OnPageLoad();
        }

        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            if (!IsActive)
                return;
        }

        public RalvitraLocation Location { get { return location; } set { SetProperty(ref location, value); } }
        public ObservableCollection<RalvitraLocationFile> Files { get { return files; } set { SetProperty(ref files, value); } }
        public bool HasData { get { return hasData; } set { SetProperty(ref hasData, value); } }

        public bool LoadingPicture { get { return loadingPicture; } set { SetProperty(ref loadingPicture, value); } }
        public bool TakingAPicture { get { return takingaPicture; } set { SetProperty(ref takingaPicture, value); } }
        public DelegateCommand TakeAPictureCommand { get; }

        public DelegateCommand<RalvitraLocationFile> ListItemTapepdCommand { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Without a "Location" parameter the location already held is kept, so a navigation
            // carrying no location reloads that same location's files.
            if (parameters.ContainsKey("Location"))
            {
                Location = parameters["Location"] as RalvitraLocation;
            }
            await OnPageLoad();
            base.OnNavigatedTo(parameters);
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey("Location"))
            {
                Location = parameters["Location"] as RalvitraLocation;
            }

            // Both navigation callbacks call OnPageLoad. The first call leaves the loading flag
            // set while it awaits, so a second call arriving meanwhile returns at once instead of
            // querying again.
            await OnPageLoad();
        }

        private async Task OnPageLoad()
        {
            if (!loading)
            {
                loading = true;
                // With no location yet, nothing is queried and Files keeps its contents, but the
                // flag is still cleared below.
                if (Location != null)
                {
                    try
                    {
                        var files = await modelProvider.GetRalvitraLocationFiles(Location.RalvitraLocationId);
                        HasData = files.Any();
                        // A new collection is assigned rather than edited in place, so the Files
                        // property raises one change notification and the list rebinds.
                        Files = new ObservableCollection<RalvitraLocationFile>(files);
                    }
                    catch (Exception e)
                    {
                        // A failed query is only reported. Files and HasData keep their previous
                        // values, and loading is reset below so a later call can retry.
                        Crashes.TrackError(e);
                    }
                }
                loading = false;
            }
        }

        private async void ItemTapped(RalvitraLocationFile obj)
        {
            if (obj != null)
            {
                try
                {
                    // A record can outlive its file on disk, so existence is checked before
                    // navigating. The image page receives the whole record as "LocationFile".
                    if (System.IO.File.Exists(obj.Path))
                    {
                        var param = new NavigationParameters();
                        param.Add("LocationFile", obj);
                        await navigationService.NavigateAsync("LocationImagePage", param);
                    }
                    else
                    {
                        await dialogService.DisplayAlertAsync("File not found", "Location image was not found under local storage", "Ok");
                        // The stale entry leaves the list first and its record is then deleted
                        // from the store, so the user is not offered the same missing file again.
                        Files.Remove(obj);
                        await modelProvider.DeleteRalvitraLocationFile(obj.RalvitraLocationFileId);
                        // Copying into a fresh collection reassigns Files and raises its change
                        // notification. HasData then turns false if this was the last item.
                        var items = Files.ToList();
                        Files = new ObservableCollection<RalvitraLocationFile>(items);
                        HasData = Files.Any();
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Checks camera permission and then storage permission, requesting each only if it is not
        /// already granted. A denied request shows an alert, while an Unknown status ends quietly.
        /// Any path that does not return early reaches the reset at the end, which re-enables the
        /// command.
        /// </summary>
        private async void TakingAPictureTapped()
        {
            TakingAPicture = true;
            TakeAPictureCommand.RaiseCanExecuteChanged();
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The request returns a dictionary keyed by permission, so the camera entry is
                    // read from it and replaces the checked status.
                    status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera))[Permission.Camera];
                }
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    try
                    {
                        status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                        if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];
                        }
                        if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            if (!await CrossMedia.Current.Initialize())
                            {
                            }
                            else if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await dialogService.DisplayAlertAsync("No Camera", ":( No camera available.", "OK");

                                TakingAPicture = false;
                                TakeAPictureCommand.RaiseCanExecuteChanged();
                                return;
                            }
                            else
                            {
                                // The plugin stores the capture under a "Temp" directory. Its path
                                // is read and copied into the project folder below.
                                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                                {
                                    Directory = "Temp",
                                });

                                // A null result means no photo came back, for example when the
                                // camera is cancelled. The busy state is reset and nothing is
                                // saved.
                                if (file == null)
                                {
                                    TakingAPicture = false;
                                    TakeAPictureCommand.RaiseCanExecuteChanged();
                                    return;
                                }

                                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                                // Photos are kept in the project folder obtained from
                                // ProjectUtils, which is created here on first use.
                                var prjFolder = await ProjectUtils.ProjectFolder(modelProvider);
                                if (!Directory.Exists(prjFolder))
                                {
                                    Directory.CreateDirectory(prjFolder);
                                }
                                byte[] bytes;
                                // The whole captured file is read into memory and passed to the
                                // resizer with 98 and 98. The returned bytes become the record's
                                // thumbnail, while the full image stays on disk as a separate
                                // copy.
                                using (var stream = new StreamReader(File.OpenRead(file.Path)))
                                {
                                    byte[] iArray;
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        stream.BaseStream.CopyTo(ms);
                                        iArray = ms.ToArray();
                                    }
                                    bytes = await iresizer.ResizeImage(iArray, 98, 98);
                                }
                                // A fresh GUID names the copy, so repeated captures do not collide
                                // in the folder. The same name is stored as the record's Name.
                                var fileName = Guid.NewGuid().ToString() + ".jpg";
                                var destinationPath = System.IO.Path.Combine(prjFolder, fileName);
                                File.Copy(file.Path, destinationPath);
                                // The media file is released only after both the thumbnail read
                                // and the copy are done, since both read from file.Path.
                                file.Dispose();
                                var pic = new RalvitraLocationFile
                                {
                                    Path = destinationPath,
                                    Name = fileName,
                                    ThumbnailImage = bytes,
                                    LocationId = Location.RalvitraLocationId
                                };
                                // The record is saved before it is added to Files, so if the store
                                // throws, the list is left unchanged and the error is caught
                                // below.
                                await modelProvider.CreateRalvitraLocationFile(pic);
                                Files.Add(pic);
                                HasData = Files.Any();
                                TakingAPicture = false;
                                TakeAPictureCommand.RaiseCanExecuteChanged();
                            }
                        }
                        else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                        {
                            await dialogService.DisplayAlertAsync("Storage Denied", "Cannot take a picture due to storage permissions.", "OK");
                        }
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                        TakingAPicture = false;
                        TakeAPictureCommand.RaiseCanExecuteChanged();
                    }
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    await dialogService.DisplayAlertAsync("Camera Denied", "Cannot take a picture due to camera permissions.", "OK");
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                TakingAPicture = false;
                TakeAPictureCommand.RaiseCanExecuteChanged();
            }
            // Final reset for paths that did not return early, including denied permissions and
            // the failures caught above.
            TakingAPicture = false;
            TakeAPictureCommand.RaiseCanExecuteChanged();
        }

    }
}
