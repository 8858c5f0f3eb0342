/*
 * Shows one location photo at reduced size and lets the user delete it. OnNavigatedTo takes the
 * file from the "LocationFile" parameter, reads it from disk and resizes it with
 * ResizeImageMaxHeight to a height of 800. The resulting bytes are exposed as FileStream for the
 * view, and a missing file shows an alert and navigates back. Deleting asks for confirmation,
 * removes the record by id, then deletes the image file, then goes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ralvitra.Model.Location;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.ImageResize;
using Ralvitra.ViewModels.Base;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ralvitra.ViewModels.Location
{
  public class LocationImagePageViewModel : BasePageViewModel, ILocationImagePageViewModel
  {
    private readonly INavigationService navigationService;
    private readonly IModelProvider modelProvider;
    private readonly IPageDialogService dialogService;
    private readonly IImageResizer iresizer;
    private bool deletingAPicure;
    private RalvitraLocationFile file;
    /// <summary>
    /// Starts as an empty array, so the view has non-null bytes before loading finishes.
    /// </summary>
    private byte[] memoryStream = new byte[0];

    public LocationImagePageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
      IImageResizer iresizer,
            IModelProvider modelProvider)
            : base()
    {
      this.navigationService = navigationService;
      this.dialogService = dialogService;
      this.modelProvider = modelProvider;
      this.iresizer = iresizer;
      DeleteAPictureCommand = new DelegateCommand(OnDeletePicureTapped);
    }
    /// <summary>
    /// The record is deleted before the file. If that throws, the error is only reported and the
    /// page stays open; a failed file delete is reported but still leads back.
    /// </summary>
    private async void OnDeletePicureTapped()
    {
      var picToDelete = this.File;
      if (picToDelete != null)
      {
        if (await dialogService.DisplayAlertAsync("Delete Picture", "Are you sure you want to delete the current picure", "Yes", "No"))
        {
          try
          {
            await modelProvider.DeleteRalvitraLocationFile(picToDelete.RalvitraLocationFileId);
            if (System.IO.File.Exists(picToDelete.Path))
            {
              try
              {
                System.IO.File.Delete(picToDelete.Path);
              }
              catch (Exception ex)
              {
                Crashes.TrackError(ex);
              }
            }
            await this.navigationService.GoBackAsync();
          }
          catch (Exception ex)
          {
            Crashes.TrackError(ex);
          }
        }
      }
    }

    public override void OnNavigatedTo(INavigationParameters parameters)
    {
      base.OnNavigatedTo(parameters);
      // The loading task starts on the calling thread, so File and FileStream are set on that
      // thread's context after each await, and exceptions inside it are not observed.
      new Func<Task>(async () =>
      {
        if (parameters.ContainsKey("LocationFile"))
        {
          // A parameter of another type sets File to null, and nothing is loaded.
          File = parameters["LocationFile"] as RalvitraLocationFile;
          if (File != null)
          {
            if (System.IO.File.Exists(File.Path))
            {
              // The whole file is read into memory, then resized to a maximum height of 800 while
              // the reader is still open.
              using (StreamReader streamReader = new StreamReader(System.IO.File.Open(File.Path, FileMode.Open)))
              {
                byte[] resizedImageArray;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                  streamReader.BaseStream.CopyTo(memoryStream);
                  resizedImageArray = memoryStream.ToArray();
                }
                var bytes = await iresizer.ResizeImageMaxHeight(resizedImageArray, 800f);
                FileStream = bytes;
              }
            }
            else
            {
              await dialogService.DisplayAlertAsync("File not found","Location image was not found under local storage","Ok");
              try
              {
                await this.navigationService.GoBackAsync();
              }
              catch { }
            }
          }
        }
      })();

    }

    public RalvitraLocationFile File
    {
      get => file;
      set => SetProperty<RalvitraLocationFile>(ref file, value);
    }

    /// <summary>
    /// Holds the resized image bytes rather than a stream; setting it notifies the view once
    /// loading completes.
    /// </summary>
    public byte[] FileStream
    {
      get => memoryStream;
      set => SetProperty(ref memoryStream, value);
    }

    public bool DeletingPicture
    {
      get => deletingAPicure;
      set => SetProperty(ref deletingAPicure, value);
    }

    public DelegateCommand DeleteAPictureCommand { get; set; }

  }
}
