/*
 * Backs a page where the user views, retakes and uploads a photo of their assigned vehicle. Init
 * loads the assigned vehicle, derives an image key from it, fetches any stored image and then
 * checks camera permission. ModifyImage takes a photo into the File field and displays it, and
 * SaveImage uploads that same File under the key Init chose. The permission result drives two
 * flags that are set to opposite values, one for a settings prompt and one for the camera UI.
 * SaveImage does nothing until a photo has been taken.
 */
using System;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using System.Security.Authentication;
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using System.IO;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Serilog;
using IxvaNix.Bypass.Mobile.Core.Security;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Resources;
using Xamarians.CropImage;
using Xamarin.Essentials;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
    public class AssociateVehiclePageModel : BasePageModel
    {
        bool _showSettingsUI;
        public bool ShouldShowSettingsUI
        {
            get => _showSettingsUI;
            set
            {
                // The equality guard means bindings only hear about real changes, so repeated
                // permission checks that reach the same result raise no PropertyChanged.
                if (_showSettingsUI == value)
                    return;

                _showSettingsUI = value;
                RaisePropertyChanged(nameof(ShouldShowSettingsUI));
            }
        }
        
        bool _showDeniedUI;
        /// <summary>
        /// Set to the opposite of ShouldShowSettingsUI by both the permission check and the
        /// permission failure in ModifyImage; only Init clears both at once before checking.
        /// </summary>
        public bool ShouldShowCameraUI
        {
            get => _showDeniedUI;
            set
            {
                if (_showDeniedUI == value)
                    return;

                _showDeniedUI = value;
                RaisePropertyChanged(nameof(ShouldShowCameraUI));
            }
        }
        
        Command _modifyCommand;
        public Command ModifyImageCommand
        {
            get { return _modifyCommand; }
           set
           {
               if (object.Equals(_modifyCommand, value))
                   return;
               _modifyCommand = value;
               RaisePropertyChanged("ModifyImageCommand");
           }
        }

        Command _saveImageCommand;
        public Command SaveImageCommand
        {
            get { return _saveImageCommand; }
            set
            {
                if (object.Equals(_saveImageCommand, value))
                    return;
                _saveImageCommand = value;
                RaisePropertyChanged("SaveImageCommand");
            }
        }

        Command _perms;
        public Command OnResumePermCheck { 
            get { return _perms; }
            set
            {
                if (object.Equals(_perms, value))
                    return;
                _perms = value;
                RaisePropertyChanged("OnResumePermCheck");
            }
        }

        Command _showSettings;
        public Command ShowSettings { 
            get { return _showSettings; } 
            set
            {
                if (object.Equals(_showSettings, value))
                    return;
                _showSettings = value;
                RaisePropertyChanged("ShowSettings");
            }
        }

        ImageSource _item_Image;
        public ImageSource item_Image
        {
            get => _item_Image;
            set
            {
                if (object.Equals(_item_Image, value))
                    return;
                _item_Image = value;
                RaisePropertyChanged("item_Image");
            }
        }

        string _imageId;
        /// <summary>
        /// Key for both fetching and uploading the image; only Init assigns it, so SaveImage
        /// depends on Init having completed first.
        /// </summary>
        private string VehicleImageId {
            get => _imageId;
            set
            {
                if (string.Equals(_imageId, value))
                    return;
                _imageId = value;
                RaisePropertyChanged("VehicleImageId");
            }
        }

        private readonly IPermissionsUIService _permissionsUIService;
        /// <summary>
        /// Latest photo from ModifyImage; it stays null until a photo succeeds, and a cancelled or
        /// failed capture keeps the previous photo.
        /// </summary>
        private MediaFile File;
        private IVehicleService _vehicleService;
        private IAppSettingsService _appSettingsService;

        MemoryStream imageCaptured = new MemoryStream();

        public AssociateVehiclePageModel(ICoreServices coreServices, INavigation navigation, IPermissionsUIService permissionsUIService, IVehicleService vehicleService, INotificationScheduler notificatonScheduler)
            : base(coreServices, notificatonScheduler)
        {
            _appSettingsService = _coreServices.AppSettingsService;
            _permissionsUIService = permissionsUIService;
            _vehicleService = vehicleService;

            // Each async command wraps its task in a lambda because Command takes a plain
            // delegate, so the returned task is not observed by the command.
            ModifyImageCommand = new Command(async () => await ModifyImage());
            SaveImageCommand = new Command(async () => await SaveImage());
            ShowSettings = new Command(ShowSettingsUI);
            OnResumePermCheck = new Command(async () => await OnResumeChecks());
        }

        private async Task SaveImage()
        {
            // Without a captured photo there is nothing to upload, so the save silently does
            // nothing.
            if (File != null)
            {
                var stream = File.GetStream();

                SetBusyFlag(true);
                var result = await _vehicleService.UploadVehicleImage(stream, VehicleImageId);
                SetBusyFlag(false);
            }
        }

        async Task OnResumeChecks()
        {
            // showSetting is false, so the check itself does not open settings; the settings
            // prompt is left to the ShowSettings command bound to ShouldShowSettingsUI.
            var hasPermission = await _permissionsUIService.EnsurePermission(PPPermissions.Camera, null, showSetting: false);
            ShouldShowSettingsUI = !hasPermission;
            ShouldShowCameraUI = hasPermission;
        }

        void ShowSettingsUI()
        {
            AppInfo.ShowSettingsUI();
        }

        /// <summary>
        /// Order matters: the key must be set before the image is fetched, and the permission check
        /// runs last so the flags reflect the current grant.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            ShouldShowCameraUI = false;
            ShouldShowSettingsUI = false;

            var vehicle = await _vehicleService.GetAssigned();
            if (vehicle != null)
            {
                // The VIN is used only when plate and state are both blank and a VIN exists; for
                // example state "TX" with plate "ABC123" gives the key "TXABC123", while blank
                // plate and state with a VIN give the VIN itself.
                if (string.IsNullOrWhiteSpace(vehicle.LicensePlate)
                    && string.IsNullOrWhiteSpace(vehicle.BaseState)
                    && !string.IsNullOrWhiteSpace(vehicle.Vin))

                {
                    VehicleImageId = vehicle.Vin;
                }
                else
                {
                    VehicleImageId = vehicle.BaseState + vehicle.LicensePlate;
                }
            }

            SetBusyFlag(true);
            // If no vehicle is assigned, the key is never set here and the fetch receives whatever
            // VehicleImageId already holds, null on first load.
            var data = await _vehicleService.GetVehicleImage(VehicleImageId);

            if (data != null)
            {
                // A new stream over the same data is handed back every time the image source asks for it.
                item_Image = ImageSource.FromStream(() =>
                {
                    return new MemoryStream(data);
                });
            }

            // Checking permission after loading lets the page choose between camera and settings
            // prompts once the image is shown.
            await OnResumeChecks();
            SetBusyFlag(false);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
        }

        #region MediaPlugin

        private async Task ModifyImage()
        {
            await CrossMedia.Current.Initialize();
            // Devices without a usable camera return early with no message and no change to the
            // current photo.
            if (!CrossMedia.Current.IsCameraAvailable ||
                !CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }
            MediaFile photo = null;
            try
            {
                photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "sample",
                    Name = "test.jpg",
                    AllowCropping = true,
                    SaveMetaData = false,
                });
            }
            catch (MediaPermissionException ex)
            {
                Log.Error(ex, "CrossMedia.Current.TakePhotoAsync needs permissions");
                // Records that the camera permission was requested, and switches the page to the
                // settings prompt so the user can grant access there.
                await _appSettingsService.SaveGlobalSetting("CamPermPrompted", true.ToString());
                ShouldShowSettingsUI = true;
                ShouldShowCameraUI = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while taking photo");
            }
            // A null photo covers cancellation as well as both caught errors, leaving File and the
            // displayed image unchanged.
            if (photo == null)
                return;
            File = photo;

            // Cropping runs as a separate step only on Android, working on the saved file path so
            // the later stream reads the file at that path.
            if (Device.RuntimePlatform == "Android")
            {
                var result = await CropImageService.Instance.CropImage(File.Path);
            }

            // The lambda reads the File field each time the image source asks for a stream, so it
            // always shows the most recent photo and gets a fresh stream on every read.
            item_Image = ImageSource.FromStream(() =>
            {
                return File.GetStream();
            });
        }
        #endregion
    }
}
