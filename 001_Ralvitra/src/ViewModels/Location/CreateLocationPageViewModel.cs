/*
 * View model for a page that creates a new location inside a session. On arrival it reads the
 * session id and picks a default name that no other location in that session uses. It also starts
 * GPS listening, and each update overwrites the coordinates of CreatedLocation. Each photo taken
 * is copied into the project folder and added to Files with a 98x98 thumbnail. The create command
 * saves the location, then adds aggregation, compaction and file records under its new id, stops
 * listening and moves to a tabbed page whose tabs depend on the license. Leaving the page stops
 * GPS and deletes photo files whose id is still 0.
 */
using Ralvitra.Model.App;
using Ralvitra.Model.Location;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Ralvitra.Model.User;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.ImageResize;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Ralvitra.ViewModels.Base;
using System.Threading.Tasks;
using Xamarin.Forms;
using Ralvitra.ViewModels.Common;

namespace Ralvitra.ViewModels.Location
{
    /// <summary>
    /// Holds the unsaved location and the photos picked for it from navigation until the create
    /// command runs. The two command guards read the CreatingLocation and TakingAPicture flags.
    /// </summary>
    public class CreateLocationPageViewModel : BasePageViewModel, ICreateLocationPageViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IModelProvider modelProvider;
        private readonly IPageDialogService dialogService;
        private readonly IImageResizer iresizer;
        /// <summary>
        /// Backs CreatingLocation. While it is true, CreateNewLocationCommand reports it cannot
        /// execute, so bound controls stay disabled during a create that is already running.
        /// </summary>
        private bool creatingLocation;
        private bool hasPictures;
        private bool takingaPicture;
        private ObservableCollection<RalvitraLocationFile> files;
        /// <summary>
        /// Set only when location permission is granted, in OnNavigatedTo or OnNavigatedFrom. It
        /// stays null otherwise, and StopLocationListening checks for that.
        /// </summary>
        private IGeolocator locator;
        /// <summary>
        /// Names of the session's existing locations, used to find a default name not yet taken. It
        /// starts empty, so the name checks work even when no session was loaded.
        /// </summary>
        private List<string> notAllowedLocationNames;
        /// <summary>
        /// Comes from the "parent" navigation parameter. When it equals
        /// nameof(LocationListPageViewModel), navigation after a create pops one page; any other
        /// value, including null, pops two.
        /// </summary>
        private string parent = "";

        public CreateLocationPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IModelProvider modelProvider, IImageResizer iresizer)
        {
            this.navigationService = navigationService;
            this.modelProvider = modelProvider;
            this.dialogService = dialogService;
            this.iresizer = iresizer;

            // The guard only reads CreatingLocation. CreateLocationTapped has to call
            // RaiseCanExecuteChanged itself each time it flips the flag.
            this.CreateNewLocationCommand = new DelegateCommand(this.CreateLocationTapped, () => !CreatingLocation);

            this.TakeAPictureCommand = new DelegateCommand(this.TakingAPictureTapped, () => !this.TakingAPicture);

            this.DeletePicFromList = new DelegateCommand<RalvitraLocationFile>(this.DeletePicFromListTapped);

            this.NotAllowedLocationNames = new List<string>();
            // CreatedLocation exists before any navigation, so the position handler and the naming
            // code can write to it straight away.
            this.CreatedLocation = new RalvitraLocation();

            this.Files = new ObservableCollection<RalvitraLocationFile>();
        }
        
        /// <summary>
        /// SetProperty only notifies bindings. The command is not told, which is why every change
        /// of this flag is followed by RaiseCanExecuteChanged.
        /// </summary>
        public bool CreatingLocation { get => creatingLocation; set => SetProperty(ref creatingLocation, value); }

        /// <summary>
        /// Recomputed from Files.Any() after every add or remove, so it is true exactly while at
        /// least one photo is listed.
        /// </summary>
        public bool HasPictures { get => hasPictures; set => SetProperty(ref hasPictures, value); }
        
        public bool TakingAPicture { get => takingaPicture; set => SetProperty(ref takingaPicture, value); }

        /// <summary>
        /// A value of 0 means no session. OnNavigatedTo then skips naming and GPS setup, and a
        /// create would save the location with session id 0.
        /// </summary>
        public int SessionId { get; set; }

        public RalvitraLocation CreatedLocation { get; set; }

        public DelegateCommand CreateNewLocationCommand { get; set; }

        public bool SupportsTakingPictures { get; set; }

        public DelegateCommand TakeAPictureCommand { get; set; }

        public DelegateCommand<RalvitraLocationFile> DeletePicFromList { get; set; }

        /// <summary>
        /// Assigning a new collection through this setter raises a change for the whole list.
        /// DeletePicFromListTapped relies on that when it rebuilds the collection.
        /// </summary>
        public ObservableCollection<RalvitraLocationFile> Files {
            get => files;
            set => SetProperty(ref files, value);
        }

        public List<string> NotAllowedLocationNames { get => notAllowedLocationNames; set => SetProperty(ref notAllowedLocationNames, value); }

        /// <summary>
        /// Unsubscribes the handler before stopping, so later updates no longer change
        /// CreatedLocation. Returns true when no locator was ever obtained. Any exception is
        /// swallowed and reported as false.
        /// </summary>
        public async Task<bool> StopLocationListening()
        {
            try
            {
                if (locator != null)
                {
                    locator.PositionChanged -= this.Locator_PositionChanged;
                    return await locator.StopListeningAsync();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Setting each Path to null means OnNavigatedFrom later finds no existing file for these
        /// entries, because File.Exists(null) returns false. The photos now referenced by saved
        /// file records therefore survive. Any exception from deleting the relative "Temp"
        /// directory is ignored, and the result is true in every case.
        /// </summary>
        public async Task<bool> CleanTemporaryFiles()
        {
            foreach (var file in this.Files)
            {
                file.Path = null;
            }            

            try
            {
                if (Directory.Exists("Temp"))
                { Directory.Delete("Temp"); }
                return await Task.FromResult(true);
            }
            catch
            {
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Finds the entry by Guid rather than by reference, deletes its file on disk, removes it
        /// and rebuilds the collection. If any step throws, the error is logged. The delete of
        /// obj.Path is then retried and the last entry in Files is removed instead. A second
        /// failure is ignored.
        /// </summary>
        private void DeletePicFromListTapped(RalvitraLocationFile obj)
        {
            if (obj != null)
            {
                var file = Files.FirstOrDefault(r => r.Guid == obj.Guid);
                if (file != null)
                {
                    try
                    {
                        if (file.Path != null)
                        {
                            File.Delete(obj.Path);
                        }

                        Files.Remove(file);
                        // The copy into a new ObservableCollection, assigned through Files, lets
                        // the bound list reload all of it, not just react to the single removal.
                        var list = Files.ToList();
                        Files = new ObservableCollection<RalvitraLocationFile>(list);
                        this.HasPictures = Files.Any();
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);

                        if (Files.Any())
                        {
                            try
                            {
                                file = Files.LastOrDefault();
                                File.Delete(obj.Path);
                                Files.Remove(file);
                                var list = Files.ToList();
                                Files = new ObservableCollection<RalvitraLocationFile>(list);
                                this.HasPictures = Files.Any();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disables its own command for the whole run. It then asks for camera permission and after
        /// that storage permission, requesting each one only when it is not already granted. A
        /// denial shows an alert, except when the status comes back as Unknown, which shows
        /// nothing.
        /// </summary>
        private async void TakingAPictureTapped()
        {
            this.TakingAPicture = true;

            this.TakeAPictureCommand.RaiseCanExecuteChanged();

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    // RequestPermissionsAsync returns a dictionary keyed by permission, so only
                    // the camera entry is read here.
                    status = results[Permission.Camera];
                }
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                        if (status != PermissionStatus.Granted)
                        {
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                            status = results[Permission.Storage];
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            // If the media plugin cannot initialize, the method resets the busy
                            // flag and returns without any message.
                            if (!await CrossMedia.Current.Initialize())
                            {
                                this.TakingAPicture = false;
                                this.TakeAPictureCommand.RaiseCanExecuteChanged();
                                return;
                            }

                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await dialogService.DisplayAlertAsync("No Camera", ":( No camera available.", "OK");
                                this.TakingAPicture = false;
                                this.TakeAPictureCommand.RaiseCanExecuteChanged();
                                return;
                            }

                            // TakePhotoAsync returns null when the user cancels the camera, which
                            // the null check below handles.
                            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                Directory = "Temp"
                            });

                            if (file == null)
                            {
                                this.TakingAPicture = false;
                                this.TakeAPictureCommand.RaiseCanExecuteChanged();
                                return;
                            }

                            string personal = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                            // The project folder is created if it is missing, because File.Copy
                            // below needs the target directory to exist.
                            string prjFolder = await ProjectUtils.ProjectFolder(this.modelProvider);

                            if (!Directory.Exists(prjFolder))
                            {
                                Directory.CreateDirectory(prjFolder);
                            }

                            byte[] imgdata = null;

                            // The whole photo is read into memory only to build the 98x98
                            // thumbnail stored in ThumbnailImage. The full-size image stays on
                            // disk as the copy made below.
                            using (var reader = new StreamReader(File.OpenRead(file.Path)))
                            {
                                byte[] bytes;
                                using (var memoryStream = new MemoryStream())
                                {
                                    reader.BaseStream.CopyTo(memoryStream);
                                    bytes = memoryStream.ToArray();
                                }

                                imgdata = await iresizer.ResizeImage(bytes, 98, 98);
                            }

                            // A fresh Guid name keeps repeated photos apart. File.Copy without
                            // overwrite would throw if the target name already existed.
                            string newFilename = Guid.NewGuid().ToString() + ".jpg";
                            string directory = Path.Combine(prjFolder, newFilename);

                            File.Copy(file.Path, directory);

                            // Disposing the MediaFile releases the plugin's hold on the captured
                            // image after the copy has been made.
                            file.Dispose();

                            // The entry has no LocationId here. CreateLocationTapped later writes
                            // a separate record for it, under the new location's id.
                            var locationFile = new RalvitraLocationFile
                            {
                                Path = directory,
                                Name = newFilename,
                                ThumbnailImage = imgdata,
                            };

                            this.Files.Add(locationFile);

                            this.HasPictures = this.Files.Any();
                            // On success the flag is reset here and again at the end of the
                            // method. Resetting twice is harmless.
                            this.TakingAPicture = false;
                            this.TakeAPictureCommand.RaiseCanExecuteChanged();
                        }
                        else if (status != PermissionStatus.Unknown)
                        {
                            await dialogService.DisplayAlertAsync("Storage Denied", "Cannot take a picture due to storage permissions.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        this.TakingAPicture = false;
                        this.TakeAPictureCommand.RaiseCanExecuteChanged();
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    await dialogService.DisplayAlertAsync("Camera Denied", "Cannot take a picture due to camera permissions.", "OK");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                this.TakingAPicture = false;
                this.TakeAPictureCommand.RaiseCanExecuteChanged();
            }

            // Every path that leaves the try normally ends here, denials included. The early
            // returns above reset the flag themselves first.
            this.TakingAPicture = false;
            this.TakeAPictureCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The order matters. It first saves the location, then adds aggregation, compaction and
        /// file records, stops GPS, clears temporary paths and only then navigates. The busy flag
        /// is re-enabled before navigation starts.
        /// </summary>
        private async void CreateLocationTapped()
        {
            this.CreatingLocation = true;
            this.CreateNewLocationCommand.RaiseCanExecuteChanged();

            // Links the new location to the session chosen in OnNavigatedTo.
            this.CreatedLocation.RalvitraSessionId = SessionId;

            // The aggregation, compaction and file records below all take
            // CreatedLocation.RalvitraLocationId, so they must be created after this call.
            await modelProvider.CreateRalvitraLocation(this.CreatedLocation);

            var appSystem = await this.modelProvider.GetAppSystem();

            // Only the user's Location-group settings are used. Each one is copied with its color,
            // order, input and type into a LocationAggregation for this location. Three Location
            // settings and two of other groups would give three records.
            var listAgg = (await modelProvider.GetUserAggregationSettingsList(appSystem.AppSystemId)).ToList().Where(g => g.Group == AggregationGroup.Location).ToList();

            if (listAgg.Any())
            {
                foreach (var uaggSettings in listAgg)
                {
                    var locationAggregation = new LocationAggregation
                    {
                        Color = uaggSettings.Color,
                        Order = uaggSettings.Order,
                        Input = uaggSettings.Input,
                        Type = uaggSettings.Type,
                        LocationId = this.CreatedLocation.RalvitraLocationId,
                    };

                    await this.modelProvider.CreateLocationAggregation(locationAggregation);
                }
            }

            // The license is read before navigation because it decides whether the
            // CompactionInfoPage tab is created.
            bool hasproLicense = await AccountUtils.HasProLicense(modelProvider);

            await CompactionUtils.MakeCompactions(this.CreatedLocation.RalvitraLocationId, modelProvider);

            // New records are built rather than saving the Files entries themselves. A failing
            // file is logged and the loop goes on with the rest. The entries in Files keep their
            // id, which is why CleanTemporaryFiles clears their Path.
            foreach (var file in Files)
            {
                try
                {
                    var locationFile = new RalvitraLocationFile
                    {
                        LocationId = this.CreatedLocation.RalvitraLocationId,
                        Name = file.Name,
                        Path = file.Path,
                        ThumbnailImage = file.ThumbnailImage,
                    };
                    await modelProvider.CreateRalvitraLocationFile(locationFile);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            // Listening stops before CreatedLocation is placed in the navigation parameters, so
            // its coordinates no longer change afterwards.
            await StopLocationListening();

            await CleanTemporaryFiles();

            this.CreatingLocation = false;
            this.CreateNewLocationCommand.RaiseCanExecuteChanged();

            try
            {
                NavigationParameters np = new NavigationParameters();
                np.Add("Location", this.CreatedLocation);

                // With a pro license the tabbed page also gets CompactionInfoPage; without one it
                // has three tabs. In both cases each "../" pops one page before the tabbed page is
                // pushed, and all navigation errors are logged, not thrown.
                if (hasproLicense)
                {
                    if (parent == nameof(LocationListPageViewModel))
                    {
                        try
                        {
                            await this.navigationService.NavigateAsync($"../RalvitraTabbedPage?createTab=LocationInfoPage&createTab=DataCollectionPage&createTab=CompactionInfoPage&createTab=LocationImagesPage", np);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            await this.navigationService.NavigateAsync($"../../RalvitraTabbedPage?createTab=LocationInfoPage&createTab=DataCollectionPage&createTab=CompactionInfoPage&createTab=LocationImagesPage", np);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                }
                else
                {
                    if (parent == nameof(LocationListPageViewModel))
                    {
                        try
                        {
                            await this.navigationService.NavigateAsync($"../RalvitraTabbedPage?createTab=LocationInfoPage&createTab=DataCollectionPage&createTab=LocationImagesPage", np);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                    else
                    {
                        try
                        {
                            await this.navigationService.NavigateAsync($"../../RalvitraTabbedPage?createTab=LocationInfoPage&createTab=DataCollectionPage&createTab=LocationImagesPage", np);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async Task<bool> CompactionAllowed(int equipmentId)
        {
            var licenses = await this.modelProvider.GetLicenses(equipmentId);

            if (licenses != null && licenses.Any())
            {
                if (licenses.Any(t => t.Type == LicenseType.Paid && t.ExpiresOn.CompareTo(DateTime.UtcNow) > 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs for every update while listening and overwrites latitude, longitude and altitude.
        /// Updates with no position are ignored. Altitude is set only here, since the first fix in
        /// OnNavigatedTo sets just latitude and longitude.
        /// </summary>
        private void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            if (e.Position != null)
            {
                this.CreatedLocation.Latitude = e.Position.Latitude;
                this.CreatedLocation.Longitude = e.Position.Longitude;
                this.CreatedLocation.Altitude = e.Position.Altitude;
            }
        }
        
        /// <summary>
        /// Stops GPS listening, but only when location permission is granted. It then deletes the
        /// photo files whose RalvitraLocationFileId is still 0. A failed delete is logged and the loop
        /// goes on.
        /// </summary>
        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            var hasperm = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            if (hasperm == PermissionStatus.Granted)
            {
                // The current geolocator is fetched again instead of using the field. Removing a
                // handler that was never added has no effect in C#.
                locator = CrossGeolocator.Current;
                locator.PositionChanged -= this.Locator_PositionChanged;

                if (locator.IsListening)
                {
                    await locator.StopListeningAsync();
                }
            }

            if (this.Files.Any())
            {
                foreach (var file in this.Files)
                {
                    // Entries whose Path was cleared by CleanTemporaryFiles fail File.Exists and
                    // are skipped.
                    if (file.RalvitraLocationFileId == 0 && File.Exists(file.Path))
                    {
                        try
                        {
                            File.Delete(file.Path);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                }
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The base handler runs first, before any parameter is read.
            base.OnNavigatedTo(parameters);

            // A session can come as an RalvitraSession or as an int "SessionId". When both are present,
            // "SessionId" is read last and wins.
            if (parameters.ContainsKey("Session"))
            {
                var ses = parameters["Session"] as RalvitraSession;
                if (ses != null)
                {
                    this.SessionId = ses.RalvitraSessionId;
                }
            }

            if (parameters.ContainsKey("SessionId"))
            {
                var sesId = parameters["SessionId"];
                if (sesId is int session)
                {
                    this.SessionId = session;
                }
            }

            if(parameters.ContainsKey("parent"))
            {
                // A "parent" value that is not a string leaves parent as null, which falls into
                // the two-level navigation branch.
                parent = parameters["parent"] as string;
            }

            // Without a session id nothing else happens: no default name, no duplicate list and no
            // GPS.
            if (this.SessionId != 0)
            {
                // get the session locations to avoid duplicate naming
                var locations = await this.modelProvider.GetRalvitraLocations(this.SessionId);

                if (locations != null)
                {
                    // Duplicate names in the session are kept as they are. The list is only used
                    // for Contains checks, which are exact and case-sensitive.
                    this.NotAllowedLocationNames = locations.Select(r => r.Name).ToList();
                }

                //load automatic location naming
                AppSettings appSettings = await this.modelProvider.GetApplicationSettings();

                if (appSettings != null)
                {
                    // Counts upward from 1 until the formatted name is not taken. With a template
                    // of "Site {0}" and existing "Site 1" and "Site 2", the result is "Site 3".
                    int count = 1;
                    string locationName = string.Format(appSettings.LocaionNameTemplate, count);

                    while (this.NotAllowedLocationNames.Contains(locationName))
                    {
                        count++;
                        locationName = string.Format(appSettings.LocaionNameTemplate, count);
                    }

                    this.CreatedLocation.Name = locationName;
                }
                else
                {
                    // Without settings the name is "Location", or, if that is taken, "Location
                    // N+1" where N is the number of existing names. Existing "Location" and "A"
                    // give "Location 3". That result is not checked against the list again.
                    if (this.NotAllowedLocationNames.Contains("Location"))
                    {
                        this.CreatedLocation.Name = "Location " + (this.NotAllowedLocationNames.Count + 1);
                    }
                    else
                    {
                        this.CreatedLocation.Name = "Location";
                    }
                }

                try
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (status != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        status = results[Permission.Location];
                    }
                    // If permission is denied, an alert is shown and CreatedLocation keeps
                    // whatever coordinates it already had. The location can still be created.
                    if (status == PermissionStatus.Granted)
                    {
                        this.locator = CrossGeolocator.Current;

                        // A single fix is taken first, so coordinates are present even if no
                        // update arrives before the create.
                        Position position = await locator.GetPositionAsync();

                        this.CreatedLocation.Latitude = position.Latitude;
                        this.CreatedLocation.Longitude = position.Longitude;

                        //Setting up geolocator to keep capturing positions
                        locator.DesiredAccuracy = 200;//meters

                        // The handler is attached before listening starts. If the geolocator is
                        // already listening from an earlier visit, the handler still receives its
                        // updates.
                        locator.PositionChanged += this.Locator_PositionChanged;

                        if (!locator.IsListening)
                        {
                            // Updates come no more often than every 2 seconds and only after at
                            // least 200 meters of movement, without heading.
                            await locator.StartListeningAsync(TimeSpan.FromSeconds(2), 200, false);
                        }
                    }
                    else
                    {
                        await dialogService.DisplayAlertAsync("Location Denied", "Cannot listen for locaiton updates.", "OK");
                    }
                }
                catch (Exception ex)
                {
                    // Any permission or GPS error is only logged. The name set above stays and the
                    // page remains usable.
                    Crashes.TrackError(ex);
                }
            }
        }
    }
}
