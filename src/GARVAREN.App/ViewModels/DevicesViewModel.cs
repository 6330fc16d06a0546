/*
 * Drives a menu screen that lists setup targets for other devices, each with a title, image and
 * link. On activation it marks the shared active tab, publishes a cleared error message and, until
 * a load has succeeded, raises a loading flag and starts an asynchronous fetch. A reply with
 * response code 200 is mapped directly. Any other code falls back to cached JSON deserialized into
 * the same body type. Both paths pass through one mapper that replaces the bound collection and
 * records success, while an exception clears both flags so the next activation retries.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using GARVAREN.App.Models;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;

namespace GARVAREN.App.ViewModels
{
    public class DevicesViewModel : ConnectionStatus
    {
        private IEventAggregator _events;
        private IDialerToServerService _dialerToServerService;
        private ICachingService _cachingService { get; }
        private bool _isShowLoadingDevices;
        /// <summary>
        /// Set to true only after a full list has been mapped. While it stays true, OnActivate
        /// skips reloading, so each instance fetches once unless a failure resets it.
        /// </summary>
        private bool IsSuccessfull;
        private BindableCollection<DevicesModel> _devices = new BindableCollection<DevicesModel>();

        public DevicesViewModel(IEventAggregator events, IDialerToServerService dialerToServerService, ICachingService cachingService) : base()
        {
            DisplayName = "ic_menu_device";
            DisplayImage = System.Windows.Application.Current.Resources[DisplayName] as System.Windows.Media.DrawingImage;
            DisplayItemName = Properties.Resources.SetupOnDevicesMenuText;
            _events = events;
            AutomationId = "ic_devices_menu";
            _cachingService = cachingService;
            _dialerToServerService = dialerToServerService;
        }

        /// <summary>
        /// OnActivate starts GetListOfDevices without awaiting it, because that method is async
        /// void. It therefore returns before the list arrives, and the fetch handles its own
        /// failures.
        /// </summary>
        protected async override void OnActivate()
        {
            try
            {
                AtomModel.ActiveTab = TabScreen.DedicatedIPLocations;
                await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                if (!IsSuccessfull)
                {
                    // Raised before the fetch starts. Only the mapper or the fetch's catch block
                    // lowers it again.
                    IsShowLoadingDevices = true;
                    GetListOfDevices();
                    return;
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
        }

        #region Properties

        public bool IsShowLoadingDevices
        {
            get { return _isShowLoadingDevices; }
            set { _isShowLoadingDevices = value; NotifyOfPropertyChange(() => IsShowLoadingDevices); }
        }

        public BindableCollection<DevicesModel> Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                NotifyOfPropertyChange(() => Devices);
            }
        }

        #endregion

        #region Button methods

        public async void GetListOfDevices()
        {
            try
            {
                // A null reply or header throws here and goes to the catch below rather than down
                // the cache path.
                DevicesReply data = await _dialerToServerService.GetSetupOtherDevices();
                if (data.header.response_code == 200)
                {
                    ObjectMapperSetupDevices(data.body);
                }
                else
                {
                    // This fallback runs for every non-200 code. If the cache has no usable
                    // content for this key, the deserialize or the mapping throws, and the catch
                    // resets both flags.
                    var content = _cachingService.GetContent("setup-other-devices");
                    SetupDevicesBody dataCached = JsonConvert.DeserializeObject<SetupDevicesBody>(content);
                    ObjectMapperSetupDevices(dataCached);
                }

            }
            catch (Exception)
            {
                // Clearing IsSuccessfull lets the next activation try again, and lowering the
                // loading flag stops the indicator.
                IsShowLoadingDevices = false;
                IsSuccessfull = false;
            }
        }

        /// <summary>
        /// Copies title, the light_x1 image and url from each entry, in order, into a new list. It
        /// then swaps in a fresh BindableCollection, so the Devices setter raises a single change
        /// notification instead of one per item. A null setup_devices list throws before any flag
        /// changes.
        /// </summary>
        private void ObjectMapperSetupDevices(SetupDevicesBody _setupDevicesBody)
        {
            var listOfDevices = new List<DevicesModel>();
            foreach (var item in _setupDevicesBody.setup_devices)
            {
                var settupDeviceGroup = new DevicesModel();
                settupDeviceGroup.Title = item.title;
                settupDeviceGroup.ImageUri = item.light_x1;
                settupDeviceGroup.URL = item.url;
                listOfDevices.Add(settupDeviceGroup);
            }
            // The flags change only after every entry has mapped, so a partial failure leaves the
            // previous state in place.
            IsShowLoadingDevices = false;
            Devices = new BindableCollection<DevicesModel>(listOfDevices);
            IsSuccessfull = true;
        }

        /// <summary>
        /// Reaches the same end state as ObjectMapperSetupDevices from a fixed three-entry list of
        /// titles, pack image paths and links, with no server or cache involved.
        /// </summary>
        private void GetListOfDevices_Hardcoded()
        {
            try
            {
                var listOfDevices = new List<DevicesModel>();

                var iOSDevices = new DevicesModel();
                iOSDevices.Title = "IOS";
                iOSDevices.ImageUri = "/GARVAREN.Common;component/assets/Devices/Device_iOS.png";
                iOSDevices.URL = "https://www.provider.example/ios/";
                listOfDevices.Add(iOSDevices);
                var androidDevices = new DevicesModel();
                androidDevices.Title = "Android";
                androidDevices.ImageUri = "/GARVAREN.Common;component/assets/Devices/Device_Android.png";
                androidDevices.URL = "https://www.provider.example/android/";
                listOfDevices.Add(androidDevices);
                var macDevices = new DevicesModel();
                macDevices.Title = "Mac";
                macDevices.ImageUri = "/GARVAREN.Common;component/assets/Devices/Device_Mac.png";
                macDevices.URL = "https://www.provider.example/macos/";
                listOfDevices.Add(macDevices);                 

                IsShowLoadingDevices = false;
                Devices = new BindableCollection<DevicesModel>(listOfDevices);
                IsSuccessfull = true;
            }
            catch (Exception)
            {
                IsShowLoadingDevices = false;
                IsSuccessfull = false;
            }
        }

        /// <summary>
        /// Called with the clicked item and opens that item's URL.
        /// </summary>
        public void RedirectSetupDevices(DevicesModel _devicesModel)
        {
            RedirectToBrowser(_devicesModel.URL);
        }

        private void RedirectToBrowser(string url)
        {
            try
            {
                // Process.Start with a URL asks the shell to open the default handler. Any
                // failure, including a null or empty URL, is caught and ignored, so a click never
                // raises an error.
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }
        #endregion
    }
}
