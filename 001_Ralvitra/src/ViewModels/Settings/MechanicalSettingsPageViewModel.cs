/*
 * Backs the page that edits the mechanical settings in the device settings record: load plate
 * diameter and the three radial offsets D1 to D3. OnNavigatedTo loads the record, creating it and
 * linking it to the application record if it is missing. It reads the user's unit system and fills
 * the bound strings and labels from the stored numbers. Each value setter converts its text back
 * with the same units and writes it into the record. The record is saved by the save command and
 * again when the page is left, and errors are reported to App Center Crashes.
 */
using System;
using Ralvitra.ViewModels.Base;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Linq;
using Ralvitra.Services.DataAccess;
using Ralvitra.Model.Settings;
using Ralvitra.Model.App;
using Ralvitra.ViewModels.Common;

namespace Ralvitra.ViewModels.Settings
{
    public class MechanicalSettingsPageViewModel : BasePageViewModel, IMechanicalSettingsPageViewModel
    {
        #region == Fields ===

        private readonly IModelProvider modelProvider;
        private bool savingsettigns;
        private UserDeviceSettings devSettings;
        private UnitSystem units;
        /// <summary>
        /// The picker's choices: four diameters, 100, 150, 200 and 300, shown as text in the
        /// current units. Their index order must match the checks in OnNavigatedTo.
        /// </summary>
        private List<string> loadPlateDiameters;
        private string loadPlateDiameter;
        private string loadPlateDiameterLabel;
        /// <summary>
        /// Each radial offset has a text value and a unit label. The value setters write back
        /// through the Cm conversion helpers, while the diameter uses the Mm ones.
        /// </summary>
        private string radialOffsetD1Value;
        private string radialOffsetD1Label;
        private string radialOffsetD2Value;
        private string radialOffsetD2Label;
        private string radialOffsetD3Value;
        private string radialOffsetD3Label;

        #endregion

        public MechanicalSettingsPageViewModel(IModelProvider modelProvider)
        {
            this.modelProvider = modelProvider;

			// Filled with Mertic text so the picker has items before OnNavigatedTo runs. It is
			// rebuilt there with the user's units.
			this.loadPlateDiameters = new List<string>
			{
				UnitsUtils.DistaceMmConvert(100, UnitSystem.Mertic),
				UnitsUtils.DistaceMmConvert(150, UnitSystem.Mertic),
				UnitsUtils.DistaceMmConvert(200, UnitSystem.Mertic),
				UnitsUtils.DistaceMmConvert(300, UnitSystem.Mertic)
			};

            this.SaveSettingsTapped = new DelegateCommand(this.OnSaveUserSettingsTapped, () => !this.SavingSettings);

            // A starting default only, replaced by the application setting on navigation.
            this.units = UnitSystem.Mertic;
        }

		#region == Event Handlers ===

        private async void OnSaveUserSettingsTapped()
        {
            // Repeats the CanExecute check so a direct call during a save does nothing.
            if (!SavingSettings)
            {
                SavingSettings = true;
                SaveSettingsTapped.RaiseCanExecuteChanged();

                try
                {
                    if (UserDeviceSettings != null)
                    {
                        await this.modelProvider.SaveRalvitraUserDeviceSettings(UserDeviceSettings);
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }


                // Reached even when the save throws, because the catch swallows the error, so the
                // button is always re-enabled.
                SavingSettings = false;
                SaveSettingsTapped.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region == Lifecycle Events ===
   
 		/// <summary>
 		/// Saves edits made without tapping save. base.OnNavigatedFrom runs after the awaited save
 		/// completes or fails.
 		/// </summary>
 		public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
				if (UserDeviceSettings != null)
				{
                    await this.modelProvider.SaveRalvitraUserDeviceSettings(UserDeviceSettings);
				}
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            base.OnNavigatedFrom(parameters);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
			base.OnNavigatedTo(parameters);

			try
			{
				var uSettings = await this.modelProvider.GetDeviceSettings();

                // First run: a device settings record is created, its generated id is stored in
                // the application record, and that record is saved.
                if (uSettings == null)
				{
					var info = await modelProvider.GetApllicationInformation();

					uSettings = new UserDeviceSettings
					{
						AppSystemId = info.AppSystemId
					};

					await this.modelProvider.CreateRalvitraUserDeviceSettings(uSettings);

					info.DeviceSettingsId = uSettings.UserDeviceSettingsId;
					await this.modelProvider.SaveAppSystem(info);
				}

				// Assigned before any value property below, because their setters write into
				// UserDeviceSettings only when it is not null.
				this.UserDeviceSettings = uSettings;

				var set = await this.modelProvider.GetApplicationSettings();

				this.units = set.MeasuringUnits;

				// Assigned through the property so the picker receives a new list in the user's
				// units before a selection is made from it.
				this.LoadPlateDiameters = new List<string>
				{
					UnitsUtils.DistaceMmConvert(100, this.units),
					UnitsUtils.DistaceMmConvert(150, this.units),
					UnitsUtils.DistaceMmConvert(200, this.units),
					UnitsUtils.DistaceMmConvert(300, this.units)
				};

				this.LoadPlateDiameterLabel = UnitsUtils.DistanceMmLabel(this.units);

				var defaultDiameter = this.LoadPlateDiameters.First();

                // The four checks use a tolerance of 1.0 and cannot overlap, so at most one
                // matches. For example, a stored 149.6 gives 0.4 for 150 and selects index 1,
                // while a stored 175 matches none and keeps index 0.
                if (Math.Abs(UserDeviceSettings.LoadPlateDiameter - 100.0) < 1.0)
                {
                    defaultDiameter = this.LoadPlateDiameters[0];
                }

                if (Math.Abs(UserDeviceSettings.LoadPlateDiameter - 150.0) < 1.0)
                {
                    defaultDiameter = this.LoadPlateDiameters[1];
                }

                if (Math.Abs(UserDeviceSettings.LoadPlateDiameter - 200.0) < 1.0)
                {
                    defaultDiameter = this.LoadPlateDiameters[2];
                }

                if (Math.Abs(UserDeviceSettings.LoadPlateDiameter - 300.0) < 1.0)
                {
                    defaultDiameter = this.LoadPlateDiameters[3];
                }



                // Setting the selection also writes the converted-back value into the record. A
                // stored value that matched no entry is replaced by the first entry's value, and
                // that value is saved on leaving.
                this.LoadPlateDiameter = defaultDiameter;

                // Each radial offset is set after the record is loaded, so its setter also writes
                // the round-tripped number back into the record.
                this.RadialOffsetD1Value = UnitsUtils.DistaceCmConvert(UserDeviceSettings.RadialOffsetD1, this.units);
                this.RadialOffsetD1Label = UnitsUtils.DistanceCmLabel(this.units);

                this.RadialOffsetD2Value = UnitsUtils.DistaceCmConvert(UserDeviceSettings.RadialOffsetD2, this.units);
                this.RadialOffsetD2Label = UnitsUtils.DistanceCmLabel(this.units);

                this.RadialOffsetD3Value = UnitsUtils.DistaceCmConvert(UserDeviceSettings.RadialOffsetD3, this.units);
                this.RadialOffsetD3Label = UnitsUtils.DistanceCmLabel(this.units);


                // Raised explicitly because SetProperty stays silent when the selected string
                // equals the previous one, and the picker got a new list above.
                this.RaisePropertyChanged(nameof(this.LoadPlateDiameter));
			}
			catch(Exception e)
			{

				Crashes.TrackError(e);
			}
		}

		#endregion

		#region == Public Properties ===

		public UserDeviceSettings UserDeviceSettings
		{
			get => this.devSettings;
			set => this.SetProperty(ref this.devSettings, value);
		}

		public bool SavingSettings
		{
			get => this.savingsettigns;
			set => this.SetProperty(ref this.savingsettigns, value);
		}

		public DelegateCommand SaveSettingsTapped { get; }

		public List<String> LoadPlateDiameters
        {
            get => this.loadPlateDiameters;
            set => this.SetProperty(ref this.loadPlateDiameters, value);
        }

        public string LoadPlateDiameter
        {
            get => this.loadPlateDiameter;
            set 
            {
                this.SetProperty(ref this.loadPlateDiameter, value);

                // A null selection, such as when the picker is cleared, is ignored so the stored
                // diameter is kept.
                if (this.UserDeviceSettings != null && value != null)
                {
                    this.UserDeviceSettings.LoadPlateDiameter = UnitsUtils.DistaceMmConvertBack(value, this.units);
                }
            }
        }

        public string LoadPlateDiameterLabel
        {
			get => this.loadPlateDiameterLabel;
			set => this.SetProperty(ref this.loadPlateDiameterLabel, value);
        }

        public string RadialOffsetD1Value
        {
            get => this.radialOffsetD1Value;
            set 
            {
                // Same pattern for D1, D2 and D3: keep the text, then convert it back with the
                // current units into the matching offset on the record when the record is loaded.
                this.SetProperty(ref this.radialOffsetD1Value, value);

                if (this.UserDeviceSettings != null)
                {
                    this.UserDeviceSettings.RadialOffsetD1 = UnitsUtils.DistaceCmConvertBack(value, this.units);
                }
            }
        }

        public string RadialOffsetD1Label
        {
            get => this.radialOffsetD1Label;
            set => this.SetProperty(ref this.radialOffsetD1Label, value);
        }

        public string RadialOffsetD2Value
        {
            get => this.radialOffsetD2Value;
            set
            {
                this.SetProperty(ref this.radialOffsetD2Value, value);

                if (this.UserDeviceSettings != null)
                {
                    this.UserDeviceSettings.RadialOffsetD2 = UnitsUtils.DistaceCmConvertBack(value, this.units);
                }
            }
        }

        public string RadialOffsetD2Label
        {
            get => this.radialOffsetD2Label;
            set => this.SetProperty(ref this.radialOffsetD2Label,value); 
        }

        public string RadialOffsetD3Value
        {
            get => this.radialOffsetD3Value;
            set
            {
                this.SetProperty(ref this.radialOffsetD3Value, value);

                if (this.UserDeviceSettings != null)
                {
                    this.UserDeviceSettings.RadialOffsetD3 = UnitsUtils.DistaceCmConvertBack(value, this.units);
                }
            }
        }

        public string RadialOffsetD3Label
        {
            get => this.radialOffsetD3Label;
            set => this.SetProperty(ref this.radialOffsetD3Label, value);
        }

        #endregion
    }
}
