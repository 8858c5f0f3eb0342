/*
 * Lets the user edit one survey location: its fields, its GPS position and its photos.
 * OnNavigatedTo copies the passed location into the existing Location object, then loads its saved
 * photos and the names of the other locations in the same session. Each new photo is copied under
 * a GUID name into the documents folder's location files folder and listed with a thumbnail. Save
 * writes the location, then creates records for listed photos that still have id 0. Once started,
 * GPS listening keeps writing position updates into Location until save, delete, unload or
 * navigating away unsubscribes it. Each command sets a busy flag and raises CanExecuteChanged
 * while its async work runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Timers;
using Ralvitra.AppResources;
using Ralvitra.Model.Location;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.ImageResize;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Prism.Services;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralvitra.ViewModels.Location
{
  /// <summary>
  /// View model for editing one survey location: its fields, GPS position and photos. Photos taken
  /// here stay unsaved (RalvitraLocationFileId 0) until Save creates their records.
  /// </summary>
  public class EditLocationPageViewModel : BasePageViewModel, IEditLocationPageViewModel, INavigationAware
  {
    private readonly INavigationService navigationService;
    private readonly IModelProvider modelProvider;
    private readonly IPageDialogService dialogService;
    private readonly IImageResizer iresizer;
    /// <summary>
    /// Busy flags read by the CanExecute predicates built in the constructor: changingLocation
    /// gates save, gpsMonitoring gates start listening, takingaPicture gates the camera, and
    /// deletingLocation gates delete.
    /// </summary>
    private bool changingLocation;
    private bool gpsMonitoring;
    private bool takingaPicture;
    private bool deletingLocation;
    private RalvitraLocation location;
    private System.Collections.ObjectModel.ObservableCollection<RalvitraLocationFile> files;
    /// <summary>
    /// Assigned only after location permission is found granted; StopLocationListening treats null
    /// as never having started listening.
    /// </summary>
    private IGeolocator locator;
    private bool hasPctures;
    /// <summary>
    /// Filled by OnNavigatedTo with the names of the other locations in the same session; this
    /// location is excluded by id, so its current name is not in the list.
    /// </summary>
    private List<string> notAllowedLocationNames;

    public EditLocationPageViewModel(
        INavigationService navigationService,
        IPageDialogService dialogService,
        IModelProvider modelProvider,
        IImageResizer iresizer)
      : base()
    {
      this.navigationService = navigationService;
      this.modelProvider = modelProvider;
      this.dialogService = dialogService;
      this.iresizer = iresizer;
      // OnNavigatedTo copies incoming values into this instance instead of replacing it.
      Location = new RalvitraLocation();
      // A flag change alone does not refresh a command's enabled state, so every place that sets
      // one of these flags also calls RaiseCanExecuteChanged.
      TakeAPictureCommand = new DelegateCommand(TakingAPictureTapped, () => !TakingAPicture);
      DeletePicFromList = new DelegateCommand<RalvitraLocationFile>(DeletePicFromListTapped);
      PageUloading = new DelegateCommand(PageIsUnloading);
      StartLocationListening = new DelegateCommand(OnStartListening, () => !GpsMonitoring);
      DeleteLocationCommand = new DelegateCommand(DeleteLocationTapped, () => !DeletingLocation);
      SaveLocationCommand = new DelegateCommand(SaveLocationTapped, () => !ChangingLocation);
      NotAllowedLocationNames = new List<string>();
      Files = new System.Collections.ObjectModel.ObservableCollection<RalvitraLocationFile>();
    }

    /// <summary>
    /// Requests location permission if needed, writes one position fix into Location, then
    /// subscribes to updates and starts listening. GpsMonitoring is reset only on denial or an
    /// exception; if the final status is Unknown, no alert is shown and the flag stays true.
    /// </summary>
    private async void OnStartListening()
    {
      try
      {
        GpsMonitoring = true;
        StartLocationListening.RaiseCanExecuteChanged();
        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
        if (status != PermissionStatus.Granted)
          status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location))[Permission.Location];
        if (status == PermissionStatus.Granted)
        {
          locator = CrossGeolocator.Current;
          var position = await locator.GetPositionAsync();
          this.Location.Latitude = position.Latitude;
          this.Location.Longitude = position.Longitude;
          // This is set after the first fix, so GetPositionAsync above ran with the locator's
          // earlier accuracy setting.
          locator.DesiredAccuracy = 50;
          locator.PositionChanged += Locator_PositionChanged;
          if (!locator.IsListening)
            locator.StartListeningAsync(TimeSpan.FromSeconds(2), 200).Wait();
        }
        else if (status != PermissionStatus.Unknown)
        {
          await dialogService.DisplayAlertAsync("Location Denied", "Cannot listen for locaiton updates.", "OK");
          GpsMonitoring = false;
          StartLocationListening.RaiseCanExecuteChanged();
        }
      }
      catch (Exception ex)
      {
        Crashes.TrackError(ex);
        GpsMonitoring = false;
        StartLocationListening.RaiseCanExecuteChanged();
      }
    }

    private async void SaveLocationTapped()
    {
      ChangingLocation = true;
      SaveLocationCommand.RaiseCanExecuteChanged();


      // The location is saved first, and the new file records below take their LocationId from
      // Location after that save.
      await this.modelProvider.SaveRalvitraLocation(this.Location);

      string docsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
      string locationPics = Path.Combine(docsPath, AppConfiguration.LocationFilesFolder);
      if (!Directory.Exists(locationPics))
        Directory.CreateDirectory(locationPics);

      // Only photos taken on this page have id 0, while photos loaded in OnNavigatedTo already
      // have records and are skipped. A failing record is reported and the loop moves on to the
      // next photo.
      foreach (var file in Files.Where(f => f.RalvitraLocationFileId == 0))
      {
        try
        {
          var newFile = new RalvitraLocationFile()
          {
            LocationId = this.Location.RalvitraLocationId,
            Name = file.Name,
            Path = file.Path,
            ThumbnailImage = file.ThumbnailImage,
          };
          await modelProvider.CreateRalvitraLocationFile(newFile);
        }
        catch (Exception ex)
        {
          Crashes.TrackError(ex);
        }
      }

      // CleanTemporaryFiles sets every listed Path to null, so the later unsaved-photo cleanup in
      // OnNavigatedFrom finds no existing paths.
      await StopLocationListening();
      await CleanTemporaryFiles();

      // The flag is cleared before GoBackAsync, so a navigation failure is only reported and the
      // save button is enabled again.
      ChangingLocation = false;
      SaveLocationCommand.RaiseCanExecuteChanged();
      try
      {
        await navigationService.GoBackAsync();
      }
      catch (Exception ex)
      {
        Crashes.TrackError(ex);
      }
    }

    /// <summary>
    /// Asks for confirmation, deletes the location by id, stops GPS and clears paths, then
    /// navigates back. A delete failure is reported and the flag reset, but the method still stops
    /// listening and navigates back.
    /// </summary>
    private async void DeleteLocationTapped()
    {
      if (await dialogService.DisplayAlertAsync("Delete Location", "Are you sure you want to delete " + this.Location.Name, "Yes", "No"))
      {
        try
        {
          DeletingLocation = true;
          DeleteLocationCommand.RaiseCanExecuteChanged();
          await modelProvider.DeleteRalvitraLocation(this.Location.RalvitraLocationId);
        }
        catch (Exception ex)
        {
          Crashes.TrackError(ex);
          DeletingLocation = false;
          DeleteLocationCommand.RaiseCanExecuteChanged();
        }
        await StopLocationListening();
        await CleanTemporaryFiles();
        DeletingLocation = false;
        DeleteLocationCommand.RaiseCanExecuteChanged();

        try
        {
          await this.navigationService.GoBackAsync();
        }
        catch (Exception ex)
        {
          Crashes.TrackError(ex);
        }
      }

    }

    /// <summary>
    /// Each step has its own empty catch, so a failure while cleaning files does not skip stopping
    /// GPS.
    /// </summary>
    private async void PageIsUnloading()
    {
      try
      {
        await CleanTemporaryFiles();
      }
      catch
      {
      }
      try
      {
        await StopLocationListening();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Matches the tapped item by Guid, deletes its image file, deletes its record only when it has
    /// a non-zero id, then removes it from the list.
    /// </summary>
    private async void DeletePicFromListTapped(RalvitraLocationFile obj)
    {
      if (obj != null)
      {
        var itemToRemove = this.Files.FirstOrDefault(r => r.Guid == obj.Guid);
        if (itemToRemove != null)
        {
          try
          {
            if (itemToRemove.Path != null && File.Exists(obj.Path))
              File.Delete(obj.Path);
            if (itemToRemove.RalvitraLocationFileId != 0)
              await modelProvider.DeleteRalvitraLocationFile(itemToRemove.RalvitraLocationFileId);
            Files.Remove(itemToRemove);
            // Files is replaced with a copy, which raises a change for the Files property itself.
            // HasPictures becomes false once the last photo is removed.
            var l = Files.ToList();
            HasPictures = l.Any();
            Files = new System.Collections.ObjectModel.ObservableCollection<RalvitraLocationFile>(l);
          }
          catch (Exception ex)
          {
            Crashes.TrackError(ex);
            if (Files.Any())
            {
              try
              {
                itemToRemove = Files.LastOrDefault();
                if (File.Exists(obj.Path))
                  File.Delete(obj.Path);
                Files.Remove(itemToRemove);

                var l = Files.ToList();
                HasPictures = l.Any();
                Files = new System.Collections.ObjectModel.ObservableCollection<RalvitraLocationFile>(l);
              }
              catch { }
            }
          }
        }
      }

    }

    /// <summary>
    /// Takes the camera permission, then the storage permission, and takes a photo into the media
    /// plugin's Temp directory. It builds a thumbnail from the photo's bytes via ResizeImage(98,
    /// 98), copies the full image into the location files folder and adds it to Files unsaved.
    /// </summary>
    private async void TakingAPictureTapped()
    {
      TakingAPicture = true;
      TakeAPictureCommand.RaiseCanExecuteChanged();


      try
      {
        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
        if (status != PermissionStatus.Granted)
          status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera))[Permission.Camera];
        if (status == PermissionStatus.Granted)
        {

          try
          {
            status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
              status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];
            if (status == PermissionStatus.Granted)
            {
              await CrossMedia.Current.Initialize();

              // If the camera is missing or taking photos is unsupported, an alert is shown, the
              // flag is reset and the method returns early.
              if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
              {
                await dialogService.DisplayAlertAsync("No Camera", ":( No camera available.", "OK");
                TakingAPicture = false;
                TakeAPictureCommand.RaiseCanExecuteChanged();
                return;
              }

              var file = await CrossMedia.Current.TakePhotoAsync(
              new StoreCameraMediaOptions
              {
                Directory = "Temp",
              }
              );

              // A null result, such as when the camera is cancelled, adds nothing and re-enables
              // the command.
              if (file == null)
              {
                TakingAPicture = false;
                TakeAPictureCommand.RaiseCanExecuteChanged();
                return;
              }
              string docsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

              string locationPics = Path.Combine(docsPath, AppConfiguration.LocationFilesFolder);
              if (!Directory.Exists(locationPics))
                Directory.CreateDirectory(locationPics);

              byte[] thumnailBytes;
              // The whole photo is read into memory because the resizer takes a byte array; the
              // reader is closed before File.Copy reads the same path.
              using (var reader = new StreamReader(File.OpenRead(file.Path)))
              {
                byte[] resizedImageArray;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                  reader.BaseStream.CopyTo(memoryStream);
                  resizedImageArray = memoryStream.ToArray();
                }

                thumnailBytes = await iresizer.ResizeImage(resizedImageArray, 98f, 98f);
              }

              // For example, a new GUID followed by ".jpg" is combined with the documents path and
              // LocationFilesFolder, so each photo gets its own file name in the shared folder.
              var name = Guid.NewGuid().ToString() + ".jpg";
              var imgFile = Path.Combine(locationPics, name);
              File.Copy(file.Path, imgFile);
              // The media file is disposed only after its path has been used for the copy.
              file.Dispose();

              var iFile = new RalvitraLocationFile()
              {
                Path = imgFile,
                Name = name,
                ThumbnailImage = thumnailBytes
              };

              // The new item has RalvitraLocationFileId 0, so Save creates its record and leaving the
              // page deletes its file.
              Files.Add(iFile);
              HasPictures = Files.Any();
              TakingAPicture = false;
              TakeAPictureCommand.RaiseCanExecuteChanged();
            }
            else if (status != PermissionStatus.Unknown)
            {
              // After a denial the method falls through to the reset at the end.
              await dialogService.DisplayAlertAsync("Storage Denied", "Cannot take a picture due to storage permissions.", "OK");
            }
          }
          catch(Exception)
          {
            TakingAPicture = false;
            TakeAPictureCommand.RaiseCanExecuteChanged();
          }
        }
        else if (status != PermissionStatus.Unknown)
        {
          await dialogService.DisplayAlertAsync("Camera Denied", "Cannot take a picture due to camera permissions.", "OK");
        }
      }
      catch (Exception)
      {
        TakingAPicture = false;
        TakeAPictureCommand.RaiseCanExecuteChanged();
      }


      // The flag is reset again here, so paths that neither return early nor throw, including
      // permission denials, also re-enable the command.
      TakingAPicture = false;
      TakeAPictureCommand.RaiseCanExecuteChanged();


    }

    /// <summary>
    /// Runs on each listener update and copies latitude, longitude and altitude, whereas the first
    /// fix in OnStartListening sets only latitude and longitude.
    /// </summary>
    private void Locator_PositionChanged(object sender, PositionEventArgs e)
    {
      if (e.Position != null)
      {
        this.Location.Latitude = e.Position.Latitude;
        this.Location.Longitude = e.Position.Longitude;
        this.Location.Altitude = e.Position.Altitude;
      }
    }
    /// <summary>
    /// If the parameter is missing or is not a RalvitraLocation, Location stays empty, no files
    /// load and NotAllowedLocationNames stays empty.
    /// </summary>
    public override async void OnNavigatedTo(INavigationParameters parameters)
    {
      if (parameters.ContainsKey("Location"))
      {
        var location = parameters["Location"] as RalvitraLocation;
        if (location != null)
        {
          this.Location.Latitude = location.Latitude;
          this.Location.Longitude = location.Longitude;
          this.Location.RalvitraLocationId = location.RalvitraLocationId;
          this.Location.SoilMoistureContent = location.SoilMoistureContent;
          this.Location.Altitude = location.Altitude;
          this.Location.Longitude = location.Longitude;
          this.Location.AverageD = location.AverageD;
          this.Location.AverageE = location.AverageE;
          this.Location.CloudEntityId = location.CloudEntityId;
          this.Location.Name = location.Name;
          this.Location.Guid = location.Guid;
          this.Location.Description = location.Description;
          this.Location.LocationStart = location.LocationStart;
          this.Location.RalvitraSessionId = location.RalvitraSessionId;
          this.Location.SyncingState = location.SyncingState;
          this.Location.EnableCompaction = location.EnableCompaction;
          this.Location.TemperatureAir = location.TemperatureAir;
          this.Location.TemperatureMaterial = location.TemperatureMaterial;
          this.Location.TemperatureSurface = location.TemperatureSurface;


          this.Title = "Edit " + this.Location.Name;

          var files = (await modelProvider.GetRalvitraLocationFiles(this.Location.RalvitraLocationId)).ToList();
          // Files and HasPictures change only when saved photos exist; otherwise the empty
          // collection from the constructor stays.
          if (files.Any())
          {
            HasPictures = true;
            this.Files = new System.Collections.ObjectModel.ObservableCollection<RalvitraLocationFile>(files);
          }

          var locs = (await modelProvider.GetRalvitraLocations(this.Location.RalvitraSessionId)).ToList();
          // The filter compares with the location field, the backing field of Location, so the
          // current location's own name is not blocked.
          NotAllowedLocationNames = locs.Where(l => l.RalvitraLocationId != this.location.RalvitraLocationId).Select(r => r.Name).ToList();

        }
      }
    }
    /// <summary>
    /// Removes the position handler and stops the listener only if location permission is still
    /// granted. It then deletes the image files of listed photos that still have id 0.
    /// </summary>
    public override async void OnNavigatedFrom(INavigationParameters parameters)
    {
      var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
      if (status == PermissionStatus.Granted)
      {
        locator = CrossGeolocator.Current;
        locator.PositionChanged -= Locator_PositionChanged;
        if (locator.IsListening)
          await locator.StopListeningAsync();
      }


      // just remove the images we are not going to use
      if (this.Files.Any())
      {
        foreach (var f in this.Files)
        {
          if (f.RalvitraLocationFileId == 0 && File.Exists(f.Path))
          {
            // A failed delete is reported and the loop continues with the next file.
            try
            {
              File.Delete(f.Path);
            }
            catch (Exception ex)
            {
              Crashes.TrackError(ex);
            }
          }
        }
      }

    }



    public bool GpsMonitoring
    {
      get => gpsMonitoring;
      set => SetProperty(ref gpsMonitoring, value);
    }
    public bool TakingAPicture
    {
      get => takingaPicture;
      set => SetProperty(ref takingaPicture, value);
    }
    public bool DeletingLocation
    {
      get => deletingLocation;
      set => SetProperty(ref deletingLocation, value);
    }
    public bool ChangingLocation
    {
      get => changingLocation;
      set => SetProperty(ref changingLocation, value);
    }
    public RalvitraLocation Location
    {
      get => location;
      set => SetProperty(ref location, value);
    }
    public DelegateCommand PageLoading { get; set; }
    public DelegateCommand PageUloading { get; set; }
    public DelegateCommand SaveLocationCommand { get; set; }
    public DelegateCommand DeleteLocationCommand { get; set; }
    public DelegateCommand StartLocationListening { get; set; }
    public DelegateCommand TakeAPictureCommand { get; }
    public DelegateCommand<RalvitraLocationFile> DeletePicFromList { get; set; }
    /// <summary>
    /// Bound views see both item changes and whole-collection replacement, since OnNavigatedTo and
    /// DeletePicFromListTapped assign new collections.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<RalvitraLocationFile> Files
    {
      get => files;
      set => SetProperty(ref files, value);
    }

    public List<string> NotAllowedLocationNames
    {
      get => notAllowedLocationNames;
      set => SetProperty(ref notAllowedLocationNames, value);
    }
    /// <summary>
    /// Not derived from Files: it is set by hand after each add, remove and load.
    /// </summary>
    public bool HasPictures
    {
      get => hasPctures;
      set => SetProperty(ref hasPctures, value);
    }
    /// <summary>
    /// Returns true when no locator was set, the locator's stop result otherwise, and false on any
    /// exception. The handler is removed before stopping, so later updates do not reach Location.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> StopLocationListening()
    {
      try
      {
        if (locator != null)
        {
          locator.PositionChanged -= Locator_PositionChanged;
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
    /// Sets Path to null on every listed file and deletes a Temp directory resolved against the
    /// current working directory. Without the recursive flag, Directory.Delete removes only an
    /// empty directory. The method returns true in every case, including when the delete throws.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> CleanTemporaryFiles()
    {
      foreach (var f in Files)
      {

        f.Path = null;
      }

      if (Directory.Exists("Temp"))
      {
        try
        {
          Directory.Delete("Temp");
          return await System.Threading.Tasks.Task.FromResult<bool>(true);
        }
        catch
        {
          return await System.Threading.Tasks.Task.FromResult<bool>(true);
        }
      }
      return await System.Threading.Tasks.Task.FromResult<bool>(true);
    }
  }
}
