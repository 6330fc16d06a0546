/*
 * Drives the locations screen: it loads countries and cities for the current protocol into the
 * shared AtomModel lists, rebuilds recent and favourite entries around them, and exposes bindable
 * collections and show/hide flags for the view. ViewLoaded is the main loader, and OnActivate and
 * OnViewLoaded both call it. After it, RebindLocation, ResetFilters and SearchCountry reshape
 * Countries and Cities from AtomModel using the search text, the active LocationFilter list and
 * the saved sort option. Filter toggles edit AtomModel.locationFilters and write flags to
 * Common.UserSettings. Connect methods check account state, work out the screen and ConnectedTo
 * value to record, set shared connection flags and then call the service.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using GARVAREN.App.Extension;
using GARVAREN.App.Models;
using GARVAREN.App.UserControls;
using GARVAREN.Core.Interfaces;
using GARVAREN.Entity.Enums;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Receives three event-aggregator messages through the Handle methods near the end, once the
    /// constructor has subscribed it. Much of the state it reads and writes sits on AtomModel and
    /// Common rather than in its own fields, so changes made here are shared with code outside this
    /// class.
    /// </summary>
    public class CountriesConnectViewModel : ConnectionStatus, IHandle<OnUpdateDedicatedIP>, IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        /// <summary>
        /// The backing fields below are replaced wholesale by ResetBindableCollection without
        /// raising change notifications. Only assignments through the public setters tell the view
        /// that a list changed.
        /// </summary>
        BindableCollection<CountryModel> _countries = new BindableCollection<CountryModel>();
        /// <summary>
        /// Also notifies HideDedicatedIP, because that flag is computed from the collection's
        /// Count. Code that needs the flag refreshed assigns a new collection instead of adding to
        /// the current one.
        /// </summary>
        public BindableCollection<DedicatedIPModel> DedicatedModel
        {
            get { return _dedicatedmodel; }
            set
            {
                _dedicatedmodel = value;
                NotifyOfPropertyChange(() => DedicatedModel);
                NotifyOfPropertyChange(() => HideDedicatedIP);
            }
        }
        BindableCollection<CountryModel> _countriesRecent = new BindableCollection<CountryModel>();
        BindableCollection<CityModel> _citiesRecent = new BindableCollection<CityModel>();
        BindableCollection<LocationModel> _locationsRecent = new BindableCollection<LocationModel>();
        BindableCollection<CountryModel> _favoriteRecent = new BindableCollection<CountryModel>();
        BindableCollection<LocationModel> _favoritelocationRecent = new BindableCollection<LocationModel>();
        BindableCollection<CityModel> _cities = new BindableCollection<CityModel>();

        BindableCollection<DedicatedIPModel> _dedicatedmodel = new BindableCollection<DedicatedIPModel>();

        BindableCollection<CityModel> _fastestmodel = new BindableCollection<CityModel>();
        /// <summary>
        /// Raises the two fastest-server visibility flags as well, since HideFastestServer reads
        /// this collection's Count.
        /// </summary>
        public BindableCollection<CityModel> FastestModel
        {
            get { return _fastestmodel; }
            set
            {
                _fastestmodel = value;
                NotifyOfPropertyChange(() => FastestModel);
                NotifyOfPropertyChange(() => HideFastestServer);
                NotifyOfPropertyChange(() => ShowFastestServer);
            }
        }

        /// <summary>
        /// Displayed country list. Search, sorting and filtering each build a new collection from
        /// AtomModel.Countries or from the current list and assign it here, instead of editing
        /// items in place.
        /// </summary>
        public BindableCollection<CountryModel> Countries
        {
            get { return _countries; }
            set
            {
                _countries = value;
                NotifyOfPropertyChange(() => Countries);
            }
        }

        /// <summary>
        /// Holds either the full city list, ordered by latency, or the cities of SelectedCountry
        /// while in city view. BindCity and SearchCountry decide which one it holds.
        /// </summary>
        public BindableCollection<CityModel> Cities
        {
            get { return _cities; }
            set
            {
                _cities = value;
                NotifyOfPropertyChange(() => Cities);
            }
        }

        public BindableCollection<CountryModel> CountriesRecent
        {
            get { return _countriesRecent; }
            set
            {
                _countriesRecent = value;
                NotifyOfPropertyChange(() => CountriesRecent);
            }
        }

        bool _isLocationRecent;
        public bool IsLocationRecent
        {
            get { return _isLocationRecent; }
            set
            {
                _isLocationRecent = value;
                NotifyOfPropertyChange(() => IsLocationRecent);
            }
        }

        /// <summary>
        /// The setter also raises HideLocationRecent, which is derived from this collection's
        /// Count.
        /// </summary>
        public BindableCollection<LocationModel> LocationsRecent
        {
            get { return _locationsRecent; }
            set
            {
                _locationsRecent = value;
                NotifyOfPropertyChange(() => LocationsRecent);
                NotifyOfPropertyChange(() => HideLocationRecent);
            }
        }
        /// <summary>
        /// Re-evaluated only when LocationsRecent is reassigned, because its notification is raised
        /// from that setter and not on item changes.
        /// </summary>
        public bool HideLocationRecent
        {
            get { return LocationsRecent.Count == 0; }
        }


        bool _showDedicatedIP;
        public bool ShowDedicatedIP
        {
            get
            {
                // Recomputed from the profile on every read, so a value written through the setter
                // lasts only until the next get. The setter's real effect is the change
                // notification. The result is true only when the dedicated IP detail, its ip and
                // its hosts are all non-null.
                _showDedicatedIP = AtomModel.Profile.body.DedicatedIpDetail != null && AtomModel.Profile.body.DedicatedIpDetail.ip != null && AtomModel.Profile.body.DedicatedIpDetail.hosts != null;
                return _showDedicatedIP;
            }
            set
            {

                _showDedicatedIP = value;
                NotifyOfPropertyChange(() => ShowDedicatedIP);
            }
        }

        #region Filters

        bool _isShowFilters;
        public bool IsShowFilters
        {
            get { return _isShowFilters; }
            set
            {
                _isShowFilters = value;
                NotifyOfPropertyChange(() => IsShowFilters);
                NotifyOfPropertyChange(() => IsShowDialog);
            }
        }

        /// <summary>
        /// True while either the filter panel or the sort options are open. It has no field of its
        /// own, so both of those setters raise its notification.
        /// </summary>
        public bool IsShowDialog
        {
            get { return IsShowFilters || IsSortOptionOpen; }
        }

        bool _isSortOptionOpen;
        public bool IsSortOptionOpen
        {
            get
            {
                return _isSortOptionOpen;
            }
            set
            {
                _isSortOptionOpen = value;
                NotifyOfPropertyChange(() => IsSortOptionOpen);
                NotifyOfPropertyChange(() => IsShowDialog);
            }
        }
        /// <summary>
        /// Opens the filter panel. FiltersApplied and FiltersCanceled both close it again.
        /// </summary>
        public void ShowFilters()
        {
            IsShowFilters = true;
        }

        #endregion
        /// <summary>
        /// Stored on AtomModel, not in this instance. The setter runs ProcessFastestServer first,
        /// so the notifications that follow report the refreshed latency, favourite icon and
        /// FastestModel.
        /// </summary>
        public CountryModel FastestCountry
        {
            get { return AtomModel.FastestCountry; }
            set
            {
                AtomModel.FastestCountry = value;
                ProcessFastestServer();
                NotifyOfPropertyChange(() => FastestCountry);
                NotifyOfPropertyChange(() => FastestModel);
                NotifyOfPropertyChange(() => ShowFastestServer);
                NotifyOfPropertyChange(() => HideFastestServer);

            }
        }
        /// <summary>
        /// Also kept on AtomModel. ProcessFastestLocation runs before the notifications, so
        /// FastestModel already holds the new location's city when the view re-reads it.
        /// </summary>
        public LocationModel FastestLocation
        {
            get { return AtomModel.FastestLocation; }
            set
            {
                AtomModel.FastestLocation = value;
                ProcessFastestLocation();
                NotifyOfPropertyChange(() => FastestLocation);
                NotifyOfPropertyChange(() => FastestModel);
                NotifyOfPropertyChange(() => ShowFastestServer);
                NotifyOfPropertyChange(() => HideFastestServer);

            }
        }

        public bool ShowFastestServer
        {
            get
            {
                // OnFav also acts as a loading guard. ViewLoaded holds it true while it reloads,
                // which hides the fastest-server row even when FastestLocation is set.
                if (FastestLocation != null && !OnFav)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ShowFastestServerSection
        {
            get
            {
                return true;
            }
        }






        public bool HideDedicatedIP
        {
            get { return DedicatedModel.Count == 0; }
        }

        public bool HideFastestServer
        {
            get
            {
                // Not the exact inverse of ShowFastestServer: this reads FastestModel's Count,
                // while that one reads FastestLocation. ProcessFastestLocation builds FastestModel
                // from FastestLocation, so the two agree once it has run.
                if (FastestModel.Count == 0 || OnFav)
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public BindableCollection<CityModel> CitiesRecent
        {
            get { return _citiesRecent; }
            set
            {
                _citiesRecent = value;
                NotifyOfPropertyChange(() => CitiesRecent);
            }
        }

        public BindableCollection<CountryModel> FavoriteRecent
        {
            get { return _favoriteRecent; }
            set
            {
                _favoriteRecent = value;
                NotifyOfPropertyChange(() => FavoriteRecent);
            }
        }

        public BindableCollection<LocationModel> FavoriteLocationRecent
        {
            get { return _favoritelocationRecent; }
            set
            {
                _favoritelocationRecent = value;
                NotifyOfPropertyChange(() => FavoriteLocationRecent);
                NotifyOfPropertyChange(() => HideFavorites);
            }
        }
        public bool HideFavorites
        {
            // Re-evaluated only on reassignment of FavoriteLocationRecent, which is how
            // MarkRemoveFavorites and ViewLoaded update it.
            get { return FavoriteLocationRecent.Count == 0; }
        }

        CountryModel _selectedCountry;
        /// <summary>
        /// The country whose cities are shown in city view. BackToCountry sets an empty
        /// CountryModel rather than null, so MarkRemoveFavorites tests both for null and for an
        /// empty CountrySlug.
        /// </summary>
        public CountryModel SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                _selectedCountry = value;
                NotifyOfPropertyChange(() => SelectedCountry);
            }
        }

        bool _OnFav;
        /// <summary>
        /// Raising both fastest-server flags here matters because both getters depend on OnFav.
        /// </summary>
        public bool OnFav
        {
            get { return _OnFav; }
            set
            {
                _OnFav = value;
                NotifyOfPropertyChange(() => OnFav);
                NotifyOfPropertyChange(() => HideFastestServer);
                NotifyOfPropertyChange(() => ShowFastestServer);
            }
        }

        bool _txtLocationSearchBar;
        /// <summary>
        /// Set to the opposite of OnFav after loading, disconnecting and cancelling. It is false on
        /// the Favorites and recent tabs and true in AllServers.
        /// </summary>
        public bool txtLocationSearchBar
        {
            get
            {
                return _txtLocationSearchBar;
            }
            set
            {
                _txtLocationSearchBar = value;
                NotifyOfPropertyChange(() => txtLocationSearchBar);
            }
        }

        /// <summary>
        /// Starts empty rather than null, so the Filter.Length reads in DockHeight, SearchCountry
        /// and OnViewLoaded work before any text is typed.
        /// </summary>
        string filter = "";

        public string Filter
        {
            get { return filter; }
            set
            {
                // Only a changed value does any work: SearchCountry rebuilds the lists, then the
                // view is told about Countries, Cities, DockHeight and IsFilter. Assigning the
                // current text again does nothing, which is why OnActivate calls SearchCountry
                // explicitly after resetting Filter.
                if (value != filter)
                {
                    filter = value;
                    SearchCountry();
                    NotifyOfPropertyChange(() => Countries);
                    NotifyOfPropertyChange(() => Cities);
                    NotifyOfPropertyChange(() => DockHeight);
                    NotifyOfPropertyChange(() => IsFilter);
                    NotifyOfPropertyChange(() => Filter);
                }

            }
        }

        public bool IsFilter
        {
            get
            {
                // True for any non-empty search text. The two GetSelectedInterfaceScreen helpers
                // use it to record ConnectedTo.City instead of ConnectedTo.Location when a
                // connection starts from search results.
                return Filter?.Length > 0;
            }
        }

        bool _showCities;
        /// <summary>
        /// Also raises ShowBackToCity so that bindings depending on both re-read them together.
        /// </summary>
        public bool ShowCities
        {
            get { return _showCities; }
            set
            {
                _showCities = value;
                NotifyOfPropertyChange(() => ShowCities);
                NotifyOfPropertyChange(() => ShowBackToCity);
            }
        }

        bool _showBackToCity;
        /// <summary>
        /// Setting it refreshes ShowCityText and ShowLocationsHeading as well. Both are its
        /// negation and have no fields of their own.
        /// </summary>
        public bool ShowBackToCity
        {
            get { return _showBackToCity; }
            set
            {
                _showBackToCity = value;

                NotifyOfPropertyChange(() => ShowCities);
                NotifyOfPropertyChange(() => ShowBackToCity);
                NotifyOfPropertyChange(() => ShowCityText);
                NotifyOfPropertyChange(() => ShowLocationsHeading);
            }
        }

        public bool ShowLocationsHeading
        {
            // Reads the field directly, so it gives the same value as ShowCityText.
            get { return !_showBackToCity; }
        }
        public bool ShowCityText
        {
            get { return !ShowBackToCity; }
        }
        /// <summary>
        /// Starts true so the country list is visible before the first load finishes.
        /// </summary>
        bool _showCountries = true;
        public bool ShowCountries
        {
            get { return _showCountries; }
            set
            {
                _showCountries = value;
                NotifyOfPropertyChange(() => ShowCountries);
            }
        }

        bool _showFavorites;
        public bool ShowFavorites
        {
            get { return _showFavorites; }
            set
            {
                _showFavorites = value;
                NotifyOfPropertyChange(() => ShowFavorites);
            }
        }

        readonly IAtomService _atomService;
        readonly IEventAggregator _events;
        ILogger logger;

        bool _isShowPingValues;
        /// <summary>
        /// Copied from user settings in OnActivate. SelectLocationWithPingValues and the bind
        /// methods push it onto each model's ShowPing.
        /// </summary>
        public bool IsShowPingValues
        {
            get { return _isShowPingValues; }
            set
            {
                _isShowPingValues = value;
                NotifyOfPropertyChange(() => IsShowPingValues);
            }
        }

        string _lastPingTime;
        /// <summary>
        /// Starts as the prefix followed by the not-available text from the constructor. ViewLoaded
        /// replaces it with the current local time after each load.
        /// </summary>
        public string LastPingTime
        {
            get { return _lastPingTime; }
            set
            {
                _lastPingTime = value;
                NotifyOfPropertyChange(() => LastPingTime);
            }
        }

        private string _selectedSortingOption;
        /// <summary>
        /// The label shown in the sort dropdown. SortLocation does not set it;
        /// RestoredLastSortingOrder, SortByDefaultLocation and Handle(OnClearPreference) do.
        /// </summary>
        public string SelectedSortingOption
        {
            get { return _selectedSortingOption; }
            set
            {
                _selectedSortingOption = value;
                NotifyOfPropertyChange(() => SelectedSortingOption);
            }
        }



        /// <summary>
        /// Gives one of two fixed heights, 420 with no search text and 3000 while searching. The
        /// Filter setter raises this property so the view re-reads it when a search starts or ends.
        /// </summary>
        public int DockHeight
        {
            get
            {
                if (Filter.Length < 1)
                {
                    return 420;
                }
                else
                {
                    return 3000;
                }

            }
        }

        /// <summary>
        /// Fills the menu entry data first, then subscribes to the aggregator so the Handle methods
        /// start receiving messages. An exception in any step is swallowed and skips every step
        /// after it.
        /// </summary>
        public CountriesConnectViewModel(IAtomService atomService, IEventAggregator events, ILogger logger)
        {
            try
            {
                DisplayName = "ic_menu_location";
                // The image is looked up in application resources under the same key as
                // DisplayName. The as cast gives null when that resource is not a DrawingImage.
                DisplayImage = Application.Current.Resources[DisplayName] as System.Windows.Media.DrawingImage;
                DisplayItemName = Properties.Resources.LocationsMenuText;
                AutomationId = "ic_locations_menu";
                _atomService = atomService;
                _events = events;
                _events.Subscribe(this);
                this.logger = logger;
                LastPingTime = Properties.Resources.LastPingPrefix + " " + Properties.Resources.NotAvailable;
            }
            catch (Exception)
            {
            }

        }

        #region Before View Loaded
        /// <summary>
        /// Runs each time the screen is activated. As async void, it returns to its caller at the
        /// first await, and any exception ends in the empty catch. When Common.ReloadLocations is
        /// set, it first returns to country view and reloads; ViewLoaded clears that flag.
        /// </summary>
        protected override async void OnActivate()
        {
            try
            {
                AtomModel.ActiveTab = TabScreen.GARVARENSmartConnect;
                ProcessFastestLocation();
                if (Common.ReloadLocations)
                {
                    BackToCountry();
                    await ViewLoaded();
                    IsLocationRecent = false;
                    AllServers();
                }
                // Publishes a message that clears any error shown from an earlier attempt.
                await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

                // The base class's ConnectedTo follows whether a connection attempt is in
                // progress.
                if (!ConnectionStatus.IsConnecting)
                {
                    ConnectedTo = ConnectedTo.Disconnected;
                }
                else
                {
                    ConnectedTo = ConnectedTo.Connect;
                }
                // Cities are fetched only when the shared list is missing or empty, so repeated
                // activations reuse it.
                if (AtomModel.Cities == null || AtomModel.Cities.Count == 0)
                {
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol();
                }

                // RebindLocation reloads the displayed lists from AtomModel, then ResetFilters
                // reapplies the active filters and search on top of them.
                RebindLocation();
                ResetFilters();

                // The dropdown entries are added only once; later activations keep the existing
                // collection.
                if (SortingOptionsDropDown == null)
                {
                    SortingOptionsDropDown = new BindableCollection<string>();
                    SortingOptionsDropDown.Add(Properties.Resources.SortByAlphabet);
                    SortingOptionsDropDown.Add(Properties.Resources.SortByPopularity);
                }
                SortingOptionsDropDown = _sortingOptionsDropDown;
                IsShowPingValues = Common.UserSettings.IsShowPingValues;

                // Each server-type setter writes its value back to Common.UserSettings and saves,
                // so copying the settings in here also saves once per flag, with unchanged values.
                IsAllServers = Common.UserSettings.AllServers;
                IsP2PServers = Common.UserSettings.P2PServer;
                IsTorServers = Common.UserSettings.TorServer;
                IsVirtualServers = Common.UserSettings.VirtualServer;
                IsQuantumServers = Common.UserSettings.QRServer;
                IsObfuscatedServers = Common.UserSettings.ObfuscatedServer;
                // Brings AtomModel.locationFilters in line with the flags just loaded from
                // settings.
                AddToLocationFilters();

                SelectLocationWithPingValues();
                BindDedicatedIp();
                // Resetting Filter alone does nothing when it is already empty, so SearchCountry
                // is called directly afterwards.
                Filter = "";
                SearchCountry();
                base.OnActivate();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// insert added with filter into lists
        /// </summary>
        private void AddToLocationFilters()
        {
            // Only adds: a filter switched off in settings is not removed here. The Contains
            // checks keep each value at most once. For example, settings with P2P and Tor on, and
            // a list already holding P2P, end as [P2P, Tor].
            if (AtomModel.locationFilters == null)
                AtomModel.locationFilters = new List<LocationFilter>();
            if (Common.UserSettings.ObfuscatedServer && !AtomModel.locationFilters.Contains(LocationFilter.Obfuscate))
                AtomModel.locationFilters.Add(LocationFilter.Obfuscate);

            if (Common.UserSettings.P2PServer && !AtomModel.locationFilters.Contains(LocationFilter.P2P))
                AtomModel.locationFilters.Add(LocationFilter.P2P);

            if (Common.UserSettings.QRServer && !AtomModel.locationFilters.Contains(LocationFilter.QR))
                AtomModel.locationFilters.Add(LocationFilter.QR);

            if (Common.UserSettings.TorServer && !AtomModel.locationFilters.Contains(LocationFilter.Tor))
                AtomModel.locationFilters.Add(LocationFilter.Tor);

            if (Common.UserSettings.VirtualServer && !AtomModel.locationFilters.Contains(LocationFilter.Virtual))
                AtomModel.locationFilters.Add(LocationFilter.Virtual);
        }
        private void SelectLocationWithPingValues()
        {
            // Select followed by ToList is used only to run the lambda over every item, and the
            // projected list is discarded. The items are changed in place; the collections
            // themselves are not replaced.
            Countries.Select(c =>
            {
                c.ShowPing = IsShowPingValues;
                return c;
            }).ToList();
            LocationsRecent.Select(c =>
            {
                c.ShowPing = IsShowPingValues;
                return c;
            }).ToList();
            FavoriteLocationRecent.Select(c =>
            {
                c.ShowPing = IsShowPingValues;
                return c;
            }).ToList();
            Cities.Select(c =>
            {
                c.ShowPing = IsShowPingValues;
                return c;
            }).ToList();

            DedicatedModel.Select(c =>
            {
                c.ShowPing = IsShowPingValues;
                return c;
            }).ToList();
        }
        /// <summary>
        /// Does nothing until Countries holds items, so on a first activation the loading is left
        /// to ViewLoaded.
        /// </summary>
        private void RebindLocation()
        {
            if (Countries.Count > 0)
            {

                Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank));
                // Cities with a measured latency come first, in ascending order, and those at 0
                // come last. Latencies 0, 80 and 35 come out as 35, 80, 0, because OrderBy on
                // Latency == 0 puts false before true.
                Cities = new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));



                LocationsRecent = new BindableCollection<LocationModel>(AtomModel.LocationsRecent);
                FavoriteLocationRecent = new BindableCollection<LocationModel>(Common.lstFavoriteLocation);
                // A saved sort option is reapplied over the Rank order built above.
                if (Common.UserSettings.LastSortedOption.IsStringNotNullorEmptyorWhitespace())
                {
                    SortLocation(Common.UserSettings.LastSortedOption);
                }
            }
        }
        private void ResetBindableCollection()
        {
            // Swaps the backing fields directly, so no change notifications fire. ViewLoaded
            // follows this with assignments through the properties, and those are what refresh the
            // view.
            _countries = new BindableCollection<CountryModel>();
            _countriesRecent = new BindableCollection<CountryModel>();
            _citiesRecent = new BindableCollection<CityModel>();
            _locationsRecent = new BindableCollection<LocationModel>();
            _favoriteRecent = new BindableCollection<CountryModel>();
            _favoritelocationRecent = new BindableCollection<LocationModel>();
            _cities = new BindableCollection<CityModel>();
            _dedicatedmodel = new BindableCollection<DedicatedIPModel>();
            _fastestmodel = new BindableCollection<CityModel>();
        }
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                // Loads when the view is attached, then re-notifies the dedicated-IP and
                // fastest-server visibility, which depend on data ViewLoaded has just fetched.
                await ViewLoaded();

                NotifyOfPropertyChange(() => ShowDedicatedIP);
                NotifyOfPropertyChange(() => ShowFastestServer);
                // Search text left from an earlier visit is applied again to the fresh lists.
                if (Filter.Length > 0)
                {
                    SearchCountry();
                }

                base.OnViewLoaded(view);
            }

            catch (Exception)
            {
            }
        }
        #endregion

        #region Events::
        public async Task ViewLoaded()
        {
            // It refetches only when a shared list is missing, a reload was requested, countries
            // never finished loading, or the displayed count differs from the number of countries
            // whose name contains the search text. Otherwise it only re-binds from AtomModel.
            // OnFav is reset both at the end of the try and after the catch, so a failed load does
            // not leave the fastest-server row hidden.
            try
            {
                logger.Info("CountriesConnect ViewLoaded - Start Time: " + DateTime.Now, null);
                OnFav = true;
                txtLocationSearchBar = !OnFav;

                List<CityModel> _tempCities = new List<CityModel>();
                List<CountryModel> _tempCountries = new List<CountryModel>();

                // Example: with search text "an", if four countries' names contain it (compared
                // after ToLower) but Countries holds five, the lists are reloaded.
                if (AtomModel.Countries == null || AtomModel.Countries.Count == 0 || AtomModel.Countries.Count(x => x.Name.ToLower().Contains(Filter.ToLower())) != Countries.Count || Common.ReloadLocations || !Common.HasCountriesLoaded || AtomModel.Cities == null || AtomModel.Cities.Count == 0)
                {
                    logger.Info("CountriesConnect ViewLoaded - Start Time: " + DateTime.Now);
                    // A requested reload empties every bound collection through its property, so
                    // the view clears before new data arrives. It also clears ReloadLocations, so
                    // later calls skip this branch.
                    if (Common.ReloadLocations)
                    {
                        logger.Info("CountriesConnect ViewLoaded - Inside Common Reload Locations - Start Time: " + DateTime.Now);
                        ResetBindableCollection();
                        NotifyOfPropertyChange(() => ShowFastestServer);
                        FastestModel = new BindableCollection<CityModel>(new List<CityModel>());
                        NotifyOfPropertyChange(() => ShowDedicatedIP);
                        DedicatedModel = new BindableCollection<DedicatedIPModel>(new List<DedicatedIPModel>());
                        FavoriteLocationRecent = new BindableCollection<LocationModel>(new List<LocationModel>());
                        LocationsRecent = new BindableCollection<LocationModel>(new List<LocationModel>());
                        Countries = new BindableCollection<CountryModel>(_tempCountries);
                        Cities = new BindableCollection<CityModel>(_tempCities);
                        Common.ReloadLocations = false;
                    }

                    // Starts from a name-ordered copy of the shared countries; when
                    // AtomModel.Countries is null the empty list is kept.
                    _tempCountries = AtomModel.Countries?.OrderBy(x => x.Name).ToList() ?? _tempCountries;
                    // Gives protoselection a default only when it is unset: the chosen protocol's
                    // Name, or "automatic" when the protocol is chosen automatically.
                    if (AtomModel.protoselection == null)
                    {
                        logger.Info("CountriesConnect ViewLoaded - Inside protoselection == null - Start Time: " + DateTime.Now);
                        if (!Common.UserSettings.IsAutomaticProtocol)
                        {
                            AtomModel.protoselection = Common.UserSettings.SelectedProtocol.Name;
                        }
                        else
                        {
                            AtomModel.protoselection = "automatic";
                        }
                    }
                    logger.Info("CountriesConnect ViewLoaded - Before GetCitiesByProtocol - Start Time: " + DateTime.Now);
                    // Cities are fetched and awaited first, because the continuation below reads
                    // AtomModel.Cities.
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol();
                    logger.Info("CountriesConnect ViewLoaded - After GetCitiesByProtocol - Start Time: " + DateTime.Now);
                    // The continuation does the whole rebuild. Reading result.Result rethrows a
                    // failed fetch inside it, and awaiting the continuation then passes that
                    // exception to the outer catch, which skips the steps after this block.
                    await _atomService.GetCountriesWithPingByProtocol().ContinueWith(result =>
                    {
                        logger.Info("CountriesConnect ViewLoaded - Inside GetCountriesWithPingByProtocol with result - " + result.Result.ToString() + " - Start Time: " + DateTime.Now);
                        AtomModel.Countries = result.Result;

                        _tempCountries = AtomModel.Countries.OrderBy(x => x.Name).ToList();
                        List<LocationModel> tempLocationRecentList = new List<LocationModel>();
                        LocationModel tempLocModel = new LocationModel();
                        List<CountryModel> tempCountryRecentList = new List<CountryModel>();
                        List<CityModel> tempCityRecentList = new List<CityModel>();
                        if (_tempCountries != null)
                        {
                            foreach (var country in AtomModel.LocationsRecent)
                            {
                                if (!country.IsCity)
                                {
                                    tempLocModel = new LocationModel();
                                    // Non-city recents are matched to the fresh country list by
                                    // CountrySlug. A match takes its favourite icon from
                                    // Common.lstFavoriteLocation, matched by name, and the recent
                                    // entry's five AddedWith flags. It is then copied into a new
                                    // LocationModel whose date, rank, P2P, server and rating
                                    // fields are taken back from the stored recent entry.
                                    var cn = _tempCountries.FirstOrDefault(x => x.CountrySlug == country.CountrySlug);
                                    var fav = Common.lstFavoriteLocation.Where(x => x.Name == cn?.Name)?.FirstOrDefault();
                                    if (cn != null)
                                    {
                                        if (fav != null)
                                        {
                                            cn.FavImgSource = Properties.Resources.FavoriteIconSelected;
                                            cn.IsFavorite = true;
                                        }
                                        else
                                        {
                                            cn.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                                            cn.IsFavorite = false;
                                        }

                                        cn.AddedWithVirtualFilter = country.AddedWithVirtualFilter;
                                        cn.AddedWithTorFilter = country.AddedWithTorFilter;
                                        cn.AddedWithQRFilter = country.AddedWithQRFilter;
                                        cn.AddedWithP2pFilter = country.AddedWithP2pFilter;
                                        cn.AddedWithObfFilter = country.AddedWithObfFilter;

                                        cn.CopyProperties(tempLocModel);
                                        tempLocModel.DateCreated = country.DateCreated;
                                        tempLocModel.IsCity = false;
                                        tempLocModel.Rank = country.Rank;
                                        tempLocModel.IsP2P = country.IsP2P;
                                        tempLocModel.NasIdentifier = country.NasIdentifier;
                                        tempLocModel.GotThumbsDown = country.GotThumbsDown;
                                        tempLocModel.GotThumbsUp = country.GotThumbsUp;
                                        tempLocModel.AddedWithObfFilter = country.AddedWithObfFilter;
                                        tempLocModel.AddedWithP2pFilter = country.AddedWithP2pFilter;
                                        tempLocModel.AddedWithQRFilter = country.AddedWithQRFilter;
                                        tempLocModel.AddedWithTorFilter = country.AddedWithTorFilter;
                                        tempLocModel.AddedWithVirtualFilter = country.AddedWithVirtualFilter;
                                        tempCountryRecentList.Add(cn);
                                    }
                                    else if (cn == null && AtomModel.LocationsRecentCache != null && AtomModel.LocationsRecentCache.Count > 0 && AtomModel.LocationsRecentCache.Any(x => x.CountrySlug.ToLower() == country.CountrySlug.ToLower()))
                                    {
                                        tempLocModel = AtomModel.LocationsRecentCache.FirstOrDefault(x => x.CountrySlug == country.CountrySlug);
                                    }
                                    else if (cn == null && AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0 && AtomModel.LocationsRecent.Any(x => x.CountrySlug.ToLower() == country.CountrySlug.ToLower()))
                                    {
                                        tempLocModel = AtomModel.LocationsRecent.FirstOrDefault(x => x.CountrySlug == country.CountrySlug);
                                    }

                                    if (tempLocationRecentList == null)
                                        tempLocationRecentList = new List<LocationModel>();
                                    tempLocationRecentList.Add(tempLocModel);
                                }
                            };
                        }
                        if (AtomModel.Cities != null)
                        {
                            _tempCities = AtomModel.Cities;

                            if (AtomModel.LocationsRecent.Any(x => x.IsCity))
                            {
                                foreach (var cities in AtomModel.LocationsRecent)
                                {
                                    if (cities.IsCity)
                                    {
                                        tempLocModel = new LocationModel();
                                        // Cities are matched by Name, not by slug. The copied
                                        // LocationModel keeps the date, server and ratings of the
                                        // recent entry, but unlike countries it does not take Rank
                                        // or IsP2P from it.
                                        var ct = _tempCities.FirstOrDefault(x => x.Name == cities.Name);
                                        var fav = Common.lstFavoriteLocation.Where(x => x.Name == ct?.Name)?.FirstOrDefault();
                                        if (ct != null)
                                        {
                                            if (fav != null)
                                            {
                                                ct.FavImgSource = Properties.Resources.FavoriteIconSelected;
                                                ct.IsFavorite = true;
                                            }
                                            else
                                            {
                                                ct.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                                                ct.IsFavorite = false;
                                            }

                                            ct.AddedWithVirtualFilter = cities.AddedWithVirtualFilter;
                                            ct.AddedWithTorFilter = cities.AddedWithTorFilter;
                                            ct.AddedWithQRFilter = cities.AddedWithQRFilter;
                                            ct.AddedWithP2pFilter = cities.AddedWithP2pFilter;
                                            ct.AddedWithObfFilter = cities.AddedWithObfFilter;

                                            ct.CopyProperties(tempLocModel);
                                            tempLocModel.DateCreated = cities.DateCreated;
                                            tempLocModel.IsCity = true;
                                            tempLocModel.NasIdentifier = cities.NasIdentifier;
                                            tempLocModel.GotThumbsUp = cities.GotThumbsUp;
                                            tempLocModel.GotThumbsDown = cities.GotThumbsDown;
                                            tempCityRecentList.Add(ct);
                                        }
                                        else if (ct == null && AtomModel.LocationsRecentCache != null && AtomModel.LocationsRecentCache.Count > 0 && AtomModel.LocationsRecentCache.Any(x => x.Name.ToLower() == cities.Name.ToLower()))
                                        {
                                            tempLocModel = AtomModel.LocationsRecentCache.FirstOrDefault(x => x.Name == cities.Name);
                                        }
                                        else if (ct == null && AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0 && AtomModel.LocationsRecent.Any(x => x.Name.ToLower() == cities.Name.ToLower()))
                                        {
                                            tempLocModel = AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == cities.Name);
                                        }

                                        if (tempLocationRecentList == null)
                                            tempLocationRecentList = new List<LocationModel>();
                                        tempLocationRecentList.Add(tempLocModel);

                                    }
                                }
                            }
                        }
                        // Recents are rebuilt with countries first, then cities. The cache is
                        // pointed at the same list object, so the next load's fallback lookups
                        // search this result.
                        AtomModel.LocationsRecent = tempLocationRecentList;
                        AtomModel.LocationsRecentCache = AtomModel.LocationsRecent;


                        // A favourite counts as supported when a country or city of the same name,
                        // compared after ToLower, exists in the lists just fetched for the current
                        // protocol.
                        if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                        {
                            for (var i = 0; i <= Common.lstFavoriteLocation.Count - 1; i++)
                            {
                                if (!Common.lstFavoriteLocation[i].IsCity)
                                {
                                    var country = AtomModel.Countries.Where(x => x.Name.ToLower() == Common.lstFavoriteLocation[i].Name.ToLower()).ToList().FirstOrDefault();
                                    if (country == null)
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = true;
                                    }
                                }
                                else
                                {
                                    var city = AtomModel.Cities.Where(x => x.Name.ToLower() == Common.lstFavoriteLocation[i].Name.ToLower()).ToList().FirstOrDefault();
                                    if (city == null)
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = true;
                                    }
                                }
                            }
                        }



                        for (int i = 0; i <= _tempCountries.Count - 1; i++)
                        {
                            // Each country's favourite icon is set from an exact name match in the
                            // favourites list, and the country gets its own cities in fetched
                            // order.
                            var fav = Common.lstFavoriteLocation.Where(x => x.Name == _tempCountries[i].Name)?.FirstOrDefault();
                            if (fav != null)
                            {
                                _tempCountries[i].FavImgSource = Properties.Resources.FavoriteIconSelected;
                                _tempCountries[i].IsFavorite = true;
                            }
                            else
                            {
                                _tempCountries[i].FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                                _tempCountries[i].IsFavorite = false;
                            }

                            var cities = _tempCities.Where(y => y.CountrySlug == _tempCountries[i].CountrySlug).ToList();
                            // FastestCityName is the first city of that country, or empty when it
                            // has none. HasCities is true only from two cities up: a country with
                            // 1 city gets false, one with 3 gets true.
                            _tempCountries[i].FastestCityName = cities.FirstOrDefault()?.Name ?? "";
                            _tempCountries[i].HasCities = cities.Count > 1;
                            _tempCountries[i].Cities = cities;
                        }
                        AtomModel.Countries = _tempCountries;
                        AtomModel.Cities = _tempCities;

                        // Recents get ProtocolSupported by the same name rule as favourites, now
                        // against the rebuilt shared lists.
                        if (AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0)
                        {
                            for (var i = 0; i <= AtomModel.LocationsRecent.Count - 1; i++)
                            {
                                if (!AtomModel.LocationsRecent[i].IsCity)
                                {
                                    var country = AtomModel.Countries.Where(x => x.Name.ToLower() == AtomModel.LocationsRecent[i]?.Name?.ToLower())?.ToList()?.FirstOrDefault();
                                    if (country == null)
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = true;
                                    }
                                }
                                else
                                {
                                    var city = AtomModel.Cities.Where(x => x.Name.ToLower() == AtomModel.LocationsRecent[i].Name.ToLower()).ToList().FirstOrDefault();
                                    if (city == null)
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = true;
                                    }
                                }
                            }
                        }
                        // Keeps only the newest Common.MaxRecents entries by DateCreated. If
                        // MaxRecents is 5 and there are 7 entries, the two oldest are dropped.
                        AtomModel.LocationsRecent = AtomModel.LocationsRecent?.OrderByDescending(x => x.DateCreated).Take(Common.MaxRecents).ToList();


                        LocationsRecent = new BindableCollection<LocationModel>(AtomModel.LocationsRecent);
                        if (Common.lstFavoriteLocation != null)
                        {
                            FavoriteLocationRecent = new BindableCollection<LocationModel>(Common.lstFavoriteLocation);
                            FavoriteLocationRecent.Select(c => { c.ShowPing = IsShowPingValues; return c; }).ToList();
                        }



                        AtomModel.Countries = _tempCountries;
                        AtomModel.Cities = _tempCities;

                        // Countries are bound in Rank order first. RestoredLastSortingOrder then
                        // re-sorts if a sort option was saved, and HasCountriesLoaded stops later
                        // calls from refetching.
                        Countries = new BindableCollection<CountryModel>(_tempCountries.OrderBy(y => y.Rank));
                        Cities = new BindableCollection<CityModel>(_tempCities);

                        Common.HasCountriesLoaded = true;
                        RestoredLastSortingOrder();
                    });

                }

                // Runs whether or not a refetch happened: the dedicated IP and fastest location
                // are refreshed, OnFav is cleared, BackToCountry returns to country view through
                // SearchCountry, and RebindLocation rebuilds from AtomModel.
                BindDedicatedIp();
                ProcessFastestLocation();
                OnFav = false;
                txtLocationSearchBar = !OnFav;
                SelectLocationWithPingValues();
                BackToCountry();

                RebindLocation();
                LastPingTime = Properties.Resources.LastPingPrefix + " " + DateTime.Now.ToString("MMMM dd, yyyy hh:mm tt");

                if (AtomModel.locationFilters == null)
                    AtomModel.locationFilters = new List<LocationFilter>();
                // With active filters, ResetFilters keeps the current set. With none, AllServers
                // rebuilds the default list, which ends either empty or as [P2P].
                if (AtomModel.locationFilters.Count > 0)
                {
                    ResetFilters();
                }
                else
                {
                    AllServers();
                }
            }
            catch (Exception)
            {
            }
            // Repeated outside the try so that a load which throws still clears OnFav and shows
            // the search bar again.
            OnFav = false;
            txtLocationSearchBar = !OnFav;
        }

        #endregion

        #region Dedicated IP

        /// <summary>
        /// Starts true, so the fastest-server section begins selected rather than the dedicated
        /// one.
        /// </summary>
        bool _isFastestServer = true;
        public bool IsFastestServer
        {
            get { return _isFastestServer; }
            set
            {
                _isFastestServer = value;
                NotifyOfPropertyChange("IsFastestServer");
            }
        }
        public void FastestServer()
        {
            // Turning the fastest section on turns the dedicated section off and shows countries
            // again. The two extra notifications repeat what the setters have already raised.
            IsFastestServer = !IsFastestServer;
            IsDedicatedServer = false;
            ShowCountries = true;
            NotifyOfPropertyChange("IsDedicatedServer");
            NotifyOfPropertyChange("IsFastestServer");
        }

        bool _isDedicatedServer;
        public bool IsDedicatedServer
        {
            get { return _isDedicatedServer; }
            set
            {
                _isDedicatedServer = value;
                NotifyOfPropertyChange("IsDedicatedServer");
            }
        }
        public void DedicatedServer()
        {

            // The dedicated section hides both the country and the city lists, and turns the
            // fastest section off.
            IsDedicatedServer = !IsDedicatedServer;
            IsFastestServer = false;
            ShowCountries = false;
            ShowCities = false;
            NotifyOfPropertyChange("IsDedicatedServer");
            NotifyOfPropertyChange("IsFastestServer");
        }
        void BindDedicatedIp()
        {
            try
            {
                // Builds the dedicated-IP row on a pool thread so the ping for it does not block
                // the caller; the method returns before the row is ready. With no dedicated IP in
                // the profile, nothing is assigned.
                Task.Run(() =>
                {
                    var _lstdedi = new List<DedicatedIPModel>();
                    var _dedi = new DedicatedIPModel();
                    if (AtomModel.Profile.body.DedicatedIpDetail != null && AtomModel.Profile.body.DedicatedIpDetail.ip != null && AtomModel.Profile.body.DedicatedIpDetail.hosts != null)
                    {
                        _dedi.CountrySlug = AtomModel.Profile.body.DedicatedIpDetail.iso;
                        _dedi.CountryName = AtomModel.Profile.body.DedicatedIpDetail.country;
                        _dedi.IP = AtomModel.Profile.body.DedicatedIpDetail.ip;
                        // Only the first of the profile's hosts is used. ConnectFromDedicatedIP
                        // later reads it back through Common.DedicatedIp.
                        _dedi.Host = AtomModel.Profile.body.DedicatedIpDetail.hosts.FirstOrDefault();
                        _dedi.Latency = _atomService.GetPingForDedicatedIP();
                        _dedi.ShowPing = IsShowPingValues;
                        _lstdedi.Add(_dedi);
                        Common.DedicatedIp = _dedi;
                        // The bound property is assigned through the dispatcher because this code
                        // runs on a pool thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            return DedicatedModel = new BindableCollection<DedicatedIPModel>(_lstdedi);
                        });
                    }
                });
            }
            catch (Exception)
            {
            }
        }



        #endregion

        #region Search Box Code
        void SearchCountry()
        {
            try
            {
                // Needs both shared lists to be non-empty; otherwise the displayed lists stay as
                // they are, and a null list throws into the empty catch. With search text it
                // filters countries; without text it either rebinds the open city view or restores
                // the full sorted lists.
                if (AtomModel.Countries.Any() && AtomModel.Cities.Any())
                {

                    if (Filter.Length >= 1)
                    {

                        // A country matches when its slug equals the text ignoring case, or when
                        // its name contains the text anywhere. "an" keeps a name such as
                        // "Germany", while a slug matches only exactly. Results are ordered by
                        // Rank.
                        Countries = new BindableCollection<CountryModel>(AtomModel.Countries.Where(x => x.CountrySlug.Equals(Filter, System.StringComparison.OrdinalIgnoreCase) || x.Name.IndexOf(Filter, System.StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(x => x.Rank));
                        Cities = new BindableCollection<CityModel>();
                        // Server-type filters narrow the search result only when something other
                        // than All is active.
                        if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0 && !AtomModel.locationFilters.Contains(LocationFilter.All))
                        {
                            Countries = applyFilterOnCountrySearch(Countries);
                        }

                        Task.Run(() =>
                        {
                            if (Cities.Any())
                            {
                                foreach (CityModel city in Cities)
                                {
                                    var ct = Cities.FirstOrDefault(x => x.Name == city.Name);
                                    var fav = Common.lstFavoriteLocation.Where(x => x.Name == ct.Name && x.IsCity)?.FirstOrDefault();
                                    if (fav != null && fav.IsCity)
                                    {
                                        ct.FavImgSource = Properties.Resources.FavoriteIconSelected;
                                        ct.IsFavorite = true;
                                    }
                                    else
                                    {
                                        ct.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                                        ct.IsFavorite = false;
                                    }
                                }
                            }
                        });
                        // A search switches to country view, closing city view, the back button
                        // and favourites. Setting IsAllServers to true also saves that setting.
                        ShowCountries = true;
                        ShowCities = false;
                        IsAllServers = true;
                        ShowBackToCity = false;
                        ShowFavorites = false;


                    }
                    else if (Filter.Length < 1)
                    {
                        // Without search text, an open city view stays open and its cities are
                        // bound again for the same country.
                        if (ShowCities && !ShowCountries)
                        {
                            BindCity(SelectedCountry);
                        }
                        else
                        {
                            ShowCities = false;
                            Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(x => x.Rank));
                            Cities = new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));



                            // Unlike the search branch, this does not require a non-empty filter
                            // list; applyFilterOnCountrySearch returns the list unchanged when
                            // there are no filters.
                            if (AtomModel.locationFilters != null && !AtomModel.locationFilters.Contains(LocationFilter.All))
                            {

                                Countries = applyFilterOnCountrySearch(Countries);
                            }
                            // Falls back to popularity. SortLocation saves the option it is given,
                            // so a first visit without a saved option stores popularity.
                            if (Common.UserSettings.LastSortedOption.IsStringNotNullorEmptyorWhitespace())
                            {
                                SortLocation(Common.UserSettings.LastSortedOption);
                            }
                            else
                            {
                                SortLocation(Properties.Resources.SortByPopularity);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        #endregion

        #region Connect Methods

        public async void ConnectFromDedicatedIP()
        {
            // Checks run in this order: account state, split tunnelling while connected,
            // ShouldStartCOC when not disconnected, a missing dedicated IP, and then a protocol
            // warning. Only when all of them pass is the dashboard shown and the connecting state
            // set.
            try
            {

                DedicatedIPModel country = Common.DedicatedIp;
                if (!Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser && Common.IsUnpaidUser == false)
                {
                    if (AtomModel.IsConnected)
                    {
                        // While connected with split tunnelling on, switching to the dedicated IP
                        // is refused with a message.
                        if (AtomModel.IsSplitEnable)
                        {
                            MessageBoxExtended.Show(Properties.Resources.ConnectionOverConnectionErrorMessageWithSplitTunneling, Properties.Resources.Connection, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "");
                            return;
                        }
                    }

                    if (!AtomModel.IsDisconnected)
                    {
                        // When a connection exists or is in progress, ShouldStartCOC receives the
                        // target IP and decides whether to go on; false stops here.
                        if (!Common.ShouldStartCOC(Common.DedicatedIp?.IP, ConnectingFrom.Dedicated, SelectedInterfaceScreen.Location, AtomModel.ConnectedTo))
                        {
                            return;
                        }
                    }
                    if (country == null)
                    {
                        ConnectionStatus.CurrentStatus = Properties.Resources.SelectCountry;
                        return;
                    }

                    // A dedicated IP connects with "ikev2" whatever the settings say. A manually
                    // chosen other protocol triggers a warning with its slug put in place of "$$",
                    // and any answer other than OK cancels. The slug is compared after ToLower, so
                    // "IKEv2" passes without a prompt.
                    if (!Common.UserSettings.IsAutomaticProtocol && Common.UserSettings.SelectedProtocol.ProtocolSlug.ToLower() != "ikev2")
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.DedicatedIpWarningMessage.Replace("$$", Common.UserSettings.SelectedProtocol.ProtocolSlug), Properties.Resources.Warning, MessageBoxButton.YesNo, Properties.Resources.Warning, false, Properties.Resources.Proceed, Properties.Resources.Cancel) != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }

                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage() { ShowDashboard = true });
                    // A second connect while one is already starting only shows a message.
                    if (!AtomModel.IsConnecting)
                    {
                        if (AtomModel.IsEnableNetworkAnalysis)
                        {
                            ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                        }
                        ConnectionStatus.ClearStatus();
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

                        if (AtomModel.IsConnected)
                        {
                            ConnectionStatus.IsConnected = false;
                        }

                        // Connecting flags on both ConnectionStatus and AtomModel are set before
                        // the service call. ConnectionStatus.ConnectedTo is set to Country, while
                        // AtomModel records DedicatedIp.
                        ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusConnecting;
                        ConnectionStatus.IsConnecting = true;
                        ConnectionStatus.Heading = string.Empty;
                        AtomModel.IsConnecting = true;
                        AtomModel.IsCancelled = false;
                        AtomModel.LastConnectionType = ConnectingFrom.Dedicated;
                        AtomModel.connectingFrom = ConnectingFrom.Dedicated;
                        AtomModel.ConnectedTo = ConnectedTo.DedicatedIp;
                        AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.Location;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.User;
                        ConnectionStatus.ConnectedTo = ConnectedTo.Country;
                        ConnectionStatus.ClearStatus();
                        ConnectionStatus.Heading = Properties.Resources.HeadingSelectedLocation;
                        SetCountryCityFlag(new StatusModel { Country = country.CountryName, CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connecting });

                        if (country != null && !string.IsNullOrEmpty(country.CountryName))
                        {
                            AtomModel.BeforeConnectionLocation = country.CountryName;
                        }
                        else
                        {
                            AtomModel.BeforeConnectionLocation = string.Empty;
                        }
                        await _atomService.ConnectDedicatedIP(country.Host, "ikev2", Common.UserSettings.IsLocalLanEnabled);
                    }
                    else
                    {
                        MessageBoxExtended.Show(Properties.Resources.ValidationAlreadyConnectingMessage, Properties.Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "");
                    }
                }
                else
                {
                    // Only one message is shown, checked in this order. Unlike the other connect
                    // methods, HasSubscription is not part of this gate.
                    if (Common.IsExpiredUser)
                    {
                        if (Common.IsGigaNews)
                        {
                            ShowAccountDialog(Properties.Resources.GigaAccountExpiredMessage);
                        }
                        else
                        {
                            ShowAccountDialog(Properties.Resources.AccountExpiredMessage);
                        }
                    }
                    else if (Common.IsUnpaidUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.UnpaidAccountMessage, Properties.Resources.UnpaidAccountHeading, MessageBoxButton.OKCancel, Properties.Resources.GARVARENAlert, false, Properties.Resources.BuyNowButtonText, Properties.Resources.Cancel) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Buy, "https://www.provider.example/pricing");
                        }
                    }
                    else if (Common.IsDisabledUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.AccountDisabledMessage, Properties.Resources.AccountDisabled, MessageBoxButton.YesNo, Properties.Resources.GARVARENAlert, false, Properties.Resources.ChatNow, Properties.Resources.NotNow) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Chat, "https://www.provider.example/");
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.AccountInActiveMessage, Properties.Resources.AccountInActive, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "") == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Renew, "https://www.provider.example/");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure puts both status holders back to not connected and to
                // ConnectedTo.Connect, so a later attempt is not blocked by a leftover
                // IsConnecting.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = ConnectedTo.Connect;
                ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
            }
        }

        public void ConnectFastestCountry(CountryModel country)
        {

            // Marks the country as recommended so GetSelectedInterfaceScreenForCountry records
            // ConnectedTo.Fastest. The flag stays set on the passed object afterwards.
            country.IsRecommendedCountry = true;
            ConnectCountry(country);
        }

        public void ConnectCountryFromCities()
        {
            ConnectCountry(SelectedCountry);
        }

        public async void ConnectCountry(CountryModel country, bool IsFromAutoConnectOnLaunch = false, bool ShouldIgnoreQRFilter = false, bool IsFromDeepLinks = false, bool IsProtcolChange = false)
        {
            // As async void, callers continue at the first await and cannot see a failure; the
            // catch resets state instead. Autoconnect marks the connection as system-initiated,
            // ShouldIgnoreQRFilter keeps the country's stored AddedWith flags, deep links connect
            // without filter flags, and IsProtcolChange is passed to ShouldStartCOC.
            try
            {
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser && Common.IsUnpaidUser == false)
                {
                    if (country == null)
                    {
                        ConnectionStatus.CurrentStatus = Properties.Resources.SelectCountry;
                        return;
                    }
                    if (!ShouldIgnoreQRFilter)
                    {
                        // Stamps the currently active filters onto the country; those flags are
                        // later sent to the service.
                        ApplyFilter(country);
                    }
                    ConnectedTo connectedTo = AtomModel.ConnectedTo;
                    // connectedTo is overwritten through the out parameter. The helper also
                    // rewrites AtomModel.ConnectedTo as a side effect, so Fastest with search text
                    // present becomes City.
                    var interfaceScreenType = GetSelectedInterfaceScreenForCountry(country, AtomModel.ConnectedTo, out connectedTo);
                    if (!AtomModel.IsDisconnected)
                    {
                        if (!Common.ShouldStartCOC(country.Name, ConnectingFrom.Country, interfaceScreenType, connectedTo, IsProtcolChange))
                        {
                            return;
                        }
                    }
                    // Asks the shell to show the dashboard before the connecting state is set.
                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage() { ShowDashboard = true });
                    if (!AtomModel.IsConnecting)
                    {
                        if (AtomModel.IsEnableNetworkAnalysis)
                        {
                            ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                        }
                        ConnectionStatus.ClearStatus();
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

                        if (AtomModel.IsConnected)
                        {
                            ConnectionStatus.IsConnected = false;
                        }

                        ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusConnecting;
                        ConnectionStatus.IsConnecting = true;
                        ConnectionStatus.Heading = string.Empty;
                        AtomModel.IsConnecting = true;
                        AtomModel.IsCancelled = false;
                        AtomModel.LastConnectionType = ConnectingFrom.Country;
                        AtomModel.connectingFrom = ConnectingFrom.Country;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.User;
                        if (IsFromAutoConnectOnLaunch)
                        {
                            AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.System;
                        }
                        AtomModel.selectedInterfaceScreen = interfaceScreenType;
                        AtomModel.ConnectedTo = connectedTo;
                        ConnectionStatus.ConnectedTo = ConnectedTo.Country;
                        ConnectionStatus.ClearStatus();
                        ConnectionStatus.Heading = Properties.Resources.HeadingSelectedLocation;
                        SetCountryCityFlag(new StatusModel { Country = country.Name, CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connecting });
                        var selectedProtocol = string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            // Uses the capitalised "Automatic", unlike the lowercase value that
                            // ViewLoaded stores in protoselection.
                            selectedProtocol = "Automatic";
                        }
                        else
                        {
                            selectedProtocol = Common.UserSettings.SelectedProtocol.Name;
                        }
                        AtomModel.LastConnectionLocationFilters = new LocationFilters();
                        AtomModel.LastConnectionLocationFilters.IsObfFilter = country.AddedWithObfFilter;
                        AtomModel.LastConnectionLocationFilters.IsQRFilter = country.AddedWithQRFilter;
                        AtomModel.LastConnectionLocationFilters.IsP2PFilter = country.AddedWithP2pFilter;
                        if (IsFromDeepLinks)
                        {
                            // Deep-link connects skip the five filter flags and return straight
                            // after the call.
                            await _atomService.ConnectCountry(country.CountrySlug, selectedProtocol, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, Common.UserSettings.IsLocalLanEnabled, country.NasIdentifier, country.GotThumbsUp, country.GotThumbsDown, false);
                            return;
                        }

                        await _atomService.ConnectCountry(country.CountrySlug, selectedProtocol, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, Common.UserSettings.IsLocalLanEnabled, country.NasIdentifier, country.GotThumbsUp, country.GotThumbsDown, false, country.AddedWithObfFilter, country.AddedWithTorFilter, country.AddedWithQRFilter, country.AddedWithP2pFilter, country.AddedWithVirtualFilter);
                    }
                    else
                    {
                        MessageBoxExtended.Show(Properties.Resources.ValidationAlreadyConnectingMessage, Properties.Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "");
                    }
                }
                else
                {
                    if (!Common.HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                        return;
                    }
                    else if (Common.IsUnpaidUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.UnpaidAccountMessage, Properties.Resources.UnpaidAccountHeading, MessageBoxButton.OKCancel, Properties.Resources.GARVARENAlert, false, Properties.Resources.BuyNowButtonText, Properties.Resources.Cancel) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Buy, "https://www.provider.example/pricing");
                        }
                    }
                    else if (Common.IsExpiredUser)
                    {
                        ShowAccountDialog(Common.AccountExpiredMessage);
                    }
                    else if (Common.IsDisabledUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.AccountDisabledMessage, Properties.Resources.AccountDisabled, MessageBoxButton.YesNo, Properties.Resources.GARVARENAlert, false, Properties.Resources.ChatNow, Properties.Resources.NotNow) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Chat, "https://www.provider.example/");
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.AccountInActiveMessage, Properties.Resources.AccountInActive, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "") == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Renew, "https://www.provider.example/");
                        }
                    }
                }
            }
            catch (Exception)
            {
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = ConnectedTo.Connect;
                ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
            }
        }
        public async void ConnectCity(CityModel city, bool IsFromAutoCaonnectOnLaunch = false, bool ShouldIgnoreQRFilter = false, bool IsProtcolChange = false)
        {
            try
            {

                // Same flow as ConnectCountry, without the deep-link path. ApplyFilter stamps the
                // active filters onto the city unless the caller asked to keep its stored flags.
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser && Common.IsUnpaidUser == false)
                {
                    if (city == null)
                    {
                        ConnectionStatus.CurrentStatus = Properties.Resources.SelectCountry;
                        return;
                    }
                    if (!ShouldIgnoreQRFilter)
                    {
                        ApplyFilter(city);
                    }
                    var connectedTo = AtomModel.ConnectedTo;
                    // Also rewrites AtomModel.ConnectedTo as a side effect; a city picked from the
                    // tray reports RecentLocation instead.
                    var interfaceScreenType = GetSelectedInterfaceScreenForCity(city, AtomModel.ConnectedTo, out connectedTo);
                    if (!AtomModel.IsDisconnected)
                    {
                        if (!Common.ShouldStartCOC(city.Name, ConnectingFrom.City, interfaceScreenType, connectedTo, IsProtcolChange))
                        {
                            return;
                        }
                    }
                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage() { ShowDashboard = true });
                    if (!AtomModel.IsConnecting)
                    {
                        if (AtomModel.IsEnableNetworkAnalysis)
                        {
                            ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                        }
                        ConnectionStatus.ClearStatus();
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

                        if (AtomModel.IsConnected)
                        {
                            ConnectionStatus.IsConnected = false;
                        }
                        ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusConnecting;
                        ConnectionStatus.IsConnecting = true;
                        ConnectionStatus.Heading = string.Empty;
                        AtomModel.IsConnecting = true;
                        AtomModel.IsCancelled = false;
                        AtomModel.LastConnectionType = ConnectingFrom.City;
                        AtomModel.connectingFrom = ConnectingFrom.City;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.User;

                        if (IsFromAutoCaonnectOnLaunch)
                        {
                            AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.System;
                        }
                        AtomModel.selectedInterfaceScreen = interfaceScreenType;
                        AtomModel.ConnectedTo = connectedTo;
                        ConnectionStatus.ConnectedTo = ConnectedTo.Country;
                        ConnectionStatus.ClearStatus();
                        ConnectionStatus.Heading = Properties.Resources.HeadingSelectedLocation;
                        // For cities the status model's Country field receives the CountrySlug,
                        // while ConnectCountry passes the country's Name.
                        SetCountryCityFlag(new StatusModel { Country = city.CountrySlug, City = city.Name, CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connecting });

                        var selectedProtocol = string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            selectedProtocol = "Automatic";
                        }
                        else
                        {
                            selectedProtocol = Common.UserSettings.SelectedProtocol.Name;
                        }
                        AtomModel.LastConnectionLocationFilters = new LocationFilters();
                        AtomModel.LastConnectionLocationFilters.IsObfFilter = city.AddedWithObfFilter;
                        AtomModel.LastConnectionLocationFilters.IsQRFilter = city.AddedWithQRFilter;
                        AtomModel.LastConnectionLocationFilters.IsP2PFilter = city.AddedWithP2pFilter;
                        await _atomService.ConnectCity(city.Name, selectedProtocol, Common.UserSettings.IsConnectToFallback, Common.UserSettings.IsLocalLanEnabled, city.NasIdentifier, city.GotThumbsUp, city.GotThumbsDown, false, city.AddedWithObfFilter, city.AddedWithTorFilter, city.AddedWithQRFilter, city.AddedWithP2pFilter, city.AddedWithVirtualFilter);
                    }
                    else
                    {
                        MessageBoxExtended.Show(Properties.Resources.ValidationAlreadyConnectingMessage, Properties.Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "");
                    }
                }
                else
                {
                    if (!Common.HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                        return;
                    }
                    else if (Common.IsUnpaidUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.UnpaidAccountMessage, Properties.Resources.UnpaidAccountHeading, MessageBoxButton.OKCancel, Properties.Resources.GARVARENAlert, false, Properties.Resources.BuyNowButtonText, Properties.Resources.Cancel) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Buy, "https://www.provider.example/pricing");
                        }
                    }
                    else if (Common.IsExpiredUser)
                    {
                        ShowAccountDialog(Common.AccountExpiredMessage);
                    }
                    else if (Common.IsDisabledUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.AccountDisabledMessage, Properties.Resources.AccountDisabled, MessageBoxButton.YesNo, Properties.Resources.GARVARENAlert, false, Properties.Resources.ChatNow, Properties.Resources.NotNow) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Chat, "https://www.provider.example/");
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.AccountInActiveMessage, Properties.Resources.AccountInActive, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "") == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Renew, "https://www.provider.example/");
                        }
                    }
                }
            }
            catch (Exception)
            {
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = ConnectedTo.Connect;
                ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
            }
        }

        public void ConnectRecentFromSidePanel(LocationModel location)
        {
            // Setting ConnectedTo to RecentLocation or FavoriteLocation first makes the
            // interface-screen helpers keep that value instead of replacing it.
            ConnectLocationFromSidePanel(location, ConnectedTo.RecentLocation);
        }
        public void ConnectFavoriteFromSidePanel(LocationModel location)
        {
            ConnectLocationFromSidePanel(location, ConnectedTo.FavoriteLocation);
        }
        public void ConnectLocationFromSidePanel(LocationModel location, ConnectedTo connectedTo, bool IsFromAutoConnectOnLaunch = false, bool IsProtcolChange = false)
        {
            try
            {
                // Runs the account and connecting checks itself, then passes to ConnectCity or
                // ConnectCountry with ShouldIgnoreQRFilter true, so the entry's stored filter
                // flags are used. Those calls are async void and return at their first await, so
                // this method finishes before the connection does.
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser && Common.IsUnpaidUser == false)
                {
                    if (!AtomModel.IsConnecting)
                    {
                        if (AtomModel.IsEnableNetworkAnalysis)
                        {
                            ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                        }
                        AtomModel.ConnectedTo = connectedTo;
                        // A null location reconnects the last one: a last city name is preferred
                        // over a last country name, and with neither nothing happens. Both lookups
                        // use an exact name match in the shared lists.
                        if (location == null)
                        {
                            var lastLocation = new LocationModel();
                            if (!string.IsNullOrEmpty(AtomModel.LastConnectedCityName))
                            {
                                AtomModel.connectingFrom = ConnectingFrom.City;
                                var city = AtomModel.Cities.Where(x => x.Name == AtomModel.LastConnectedCityName)?.FirstOrDefault();
                                city.CopyProperties(lastLocation);
                                lastLocation.IsCity = true;
                                ConnectCity(city, IsFromAutoConnectOnLaunch, true, IsProtcolChange);
                            }
                            else if (!string.IsNullOrEmpty(AtomModel.LastConnectedCountryName))
                            {
                                AtomModel.connectingFrom = ConnectingFrom.Country;
                                var country = AtomModel.Countries.Where(x => x.Name == AtomModel.LastConnectedCountryName)?.FirstOrDefault();
                                country.CopyProperties(lastLocation);
                                ConnectCountry(country, IsFromAutoConnectOnLaunch, true, false, IsProtcolChange);
                            }


                        }
                        else
                        {
                            if (location.IsCity)
                            {
                                // A stored City object is preferred; otherwise a new CityModel is
                                // filled from the location through CopyProperties.
                                CityModel c = new CityModel();
                                location.CopyProperties(c);
                                if (location.City == null)
                                    location.CopyProperties(c);
                                else
                                {
                                    c = location.City;
                                }
                                ConnectCity(c, IsFromAutoConnectOnLaunch, true, IsProtcolChange);
                            }
                            else
                            {
                                // Country entries are always rebuilt as a new CountryModel filled
                                // from the location through CopyProperties.
                                CountryModel c = new CountryModel();
                                location.CopyProperties(c);
                                ConnectCountry(c, IsFromAutoConnectOnLaunch, true, false, IsProtcolChange);
                            }
                        }
                    }

                    else
                    {
                        MessageBoxExtended.Show(Properties.Resources.ValidationAlreadyConnectingMessage, Properties.Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "");
                    }
                }
                else
                {
                    if (!Common.HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                        return;
                    }
                    else if (Common.IsUnpaidUser)
                    {
                        if (MessageBoxExtended.Show(Properties.Resources.UnpaidAccountMessage, Properties.Resources.UnpaidAccountHeading, MessageBoxButton.OKCancel, Properties.Resources.GARVARENAlert, false, Properties.Resources.BuyNowButtonText, Properties.Resources.Cancel) == MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(Constants.Action_Buy, "https://www.provider.example/pricing");
                        }
                    }
                    else if (Common.IsExpiredUser)
                    {
                        // In these branches the dialogs are queued on the UI dispatcher instead of
                        // being shown inline, and this method does not wait for them.
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            ShowAccountDialog(Common.AccountExpiredMessage);
                        });
                    }
                    else if (Common.IsDisabledUser)
                    {
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            if (MessageBoxExtended.Show(Properties.Resources.AccountDisabledMessage, Properties.Resources.AccountDisabled, MessageBoxButton.YesNo, Properties.Resources.GARVARENAlert, false, Properties.Resources.ChatNow, Properties.Resources.NotNow) == MessageBoxResult.OK)
                            {
                                Helper.BrowserHelper.OpenBrowser(Constants.Action_Chat, "https://www.provider.example/");
                            }
                        });
                    }
                    else if (Common.IsInActiveUser)
                    {
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            if (MessageBoxExtended.Show(Properties.Resources.AccountInActiveMessage, Properties.Resources.AccountInActive, MessageBoxButton.OK, Properties.Resources.GARVARENAlert, false, Properties.Resources.OK, "") == MessageBoxResult.OK)
                            {
                                Helper.BrowserHelper.OpenBrowser(Constants.Action_Renew, "https://www.provider.example/");
                            }
                        });
                    }
                }
            }
            catch (Exception)
            {
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = ConnectedTo.Connect;
                ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
            }
        }

        #endregion

        public async void BindCity(CountryModel country)
        {
            // Switches to the city view of one country and does nothing while a connection is
            // starting. Filter is cleared first so leftover search text does not narrow the lists
            // that follow.
            try
            {
                if (country == null)
                {
                    ConnectionStatus.CurrentStatus = Properties.Resources.SelectCountry;
                    return;
                }
                if (!AtomModel.IsConnecting)
                {
                    Filter = "";
                    ShowCities = true;
                    ShowCountries = false;

                    // Cities are fetched only when the shared list is empty.
                    if (AtomModel.Cities.Count == 0)
                    {
                        AtomModel.Cities = await _atomService.GetCitiesByProtocol();
                    }

                    // Cities are selected by country slug. Measured latencies come first in
                    // ascending order and zeros last, and a country with no cities gets an empty
                    // collection.
                    var list = AtomModel.Cities?.Where(x => x.CountrySlug == country.CountrySlug).ToList();

                    if (list == null || list.Count == 0)
                    {
                        list = new List<CityModel>();
                        Cities = list == null ? new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency)) : new BindableCollection<CityModel>();
                    }
                    else
                    {
                        Cities = new BindableCollection<CityModel>(list?.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));
                    }

                    // Active server-type filters narrow the cities. The city version of the filter
                    // has no favourite clause.
                    Cities = applyFilterOnCitySearch(Cities);

                    foreach (CityModel city in Cities)
                    {
                        // Only city favourites count here, so a country favourite with the same
                        // name does not mark a city.
                        var ct = Cities.FirstOrDefault(x => x.Name == city.Name);
                        var fav = Common.lstFavoriteLocation.Where(x => x.Name == ct.Name && x.IsCity)?.FirstOrDefault();
                        if (fav != null && fav.IsCity)
                        {
                            ct.FavImgSource = Properties.Resources.FavoriteIconSelected;
                            ct.IsFavorite = true;
                        }
                        else
                        {
                            ct.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                            ct.IsFavorite = false;
                        }
                    }

                    SelectedCountry = country;
                    ShowBackToCity = true;
                    if (Cities != null && Cities.Count > 0)
                    {
                        Cities.Select(c =>
                        {
                            c.ShowPing = IsShowPingValues;
                            return c;
                        }).ToList();
                    }
                }
            }
            catch (Exception)
            {
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = ConnectedTo.Connect;
                ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
            }
        }
        public void BackToCountry()
        {
            try
            {
                // Leaves an empty CountryModel as SelectedCountry. With ShowCities now false,
                // SearchCountry restores the full or searched country list instead of rebinding
                // cities.
                ShowCities = false;
                ShowBackToCity = false;
                ShowCountries = true;
                SelectedCountry = new CountryModel();
                SearchCountry();
            }
            catch (Exception)
            {
            }
        }


        public void MarkRemoveFastestFavorites(LocationModel location)
        {
            try
            {
                // Toggles the favourite on the City part of the fastest location.
                MarkRemoveCityFavorites(location.City);
            }
            catch (Exception)
            {
            }
        }

        public void MarkRemoveCountryFavorites(CountryModel country)
        {
            try
            {
                // Toggled through a LocationModel copy with source "Location", so the currently
                // active filters are stamped onto the favourite.
                LocationModel location = new LocationModel();
                country.CopyProperties(location);
                MarkRemoveFavorites(location, "Location");

                var cntry = AtomModel.Countries.FirstOrDefault(x => x.CountrySlug == country.CountrySlug);
                if (cntry != null) cntry.IsFavorite = country.IsFavorite;
            }
            catch (Exception)
            {
            }
        }

        public void MarkRemoveDashboardFavorites(CountryModel country)
        {
            try
            {


                // Dashboard toggles also stamp the active filters, since only the "Recent" source
                // skips that step.
                LocationModel location = new LocationModel();
                country.CopyProperties(location);
                MarkRemoveFavorites(location, "Dashboard");

            }
            catch (Exception)
            {
            }
        }

        public void MarkRemoveDashboardCityFavorites(CityModel city)
        {
            try
            {

                LocationModel location = new LocationModel();
                city.CopyProperties(location);
                // IsCity is set after copying so the favourite is matched and stored as a city.
                location.IsCity = true;
                MarkRemoveFavorites(location, "Dashboard");

            }
            catch (Exception)
            {
            }
        }
        public void MarkRemoveCityFavorites(CityModel city)
        {
            try
            {
                LocationModel location = new LocationModel();
                city.CopyProperties(location);
                location.IsCity = true;
                MarkRemoveFavorites(location, "Location");
            }
            catch (Exception)
            {
            }
        }

        public void MarkRemoveFavorites(LocationModel location)
        {
            // Entries with the "Recent" source skip ApplyFilter and keep the filter flags they
            // were stored with; every other source stamps the current filters.
            MarkRemoveFavorites(location, "Recent");
        }

        public void MarkRemoveFavorites(LocationModel location, string source)
        {
            try
            {
                if (Common.lstFavoriteLocation == null)
                {

                    Common.lstFavoriteLocation = new List<LocationModel>();
                }
                if (source != "Recent")
                {
                    ApplyFilter(location);

                }



                if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                {
                    // A favourite matches on Name and IsCity together, so a country and a city
                    // with the same name are separate favourites. A match is removed and also
                    // queued in PendingRemoveFavoriteList; with no match, the passed object itself
                    // is added.
                    var result = Common.lstFavoriteLocation.Where(x => x.Name == location.Name && x.IsCity == location.IsCity)?.FirstOrDefault();
                    if (result != null)
                    {
                        location.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                        location.IsFavorite = false;
                        if (Common.PendingRemoveFavoriteList == null)
                            Common.PendingRemoveFavoriteList = new List<LocationModel>();
                        Common.PendingRemoveFavoriteList.Add(result);
                        Common.lstFavoriteLocation.Remove(result);
                    }
                    else
                    {
                        location.FavImgSource = Properties.Resources.FavoriteIconSelected;
                        location.IsFavorite = true;
                        // ProtocolSupported compares CountrySlug against the current country list,
                        // for cities too, so a city counts as supported when its country is
                        // offered.
                        if (AtomModel.Countries.Any(x => x.CountrySlug == location.CountrySlug))
                        {
                            location.ProtocolSupported = true;
                        }
                        else
                        {
                            location.ProtocolSupported = false;
                        }
                        Common.lstFavoriteLocation.Add(location);
                    }

                }
                else
                {
                    location.FavImgSource = Properties.Resources.FavoriteIconSelected;
                    location.IsFavorite = true;
                    if (AtomModel.Countries.Any(x => x.CountrySlug == location.CountrySlug))
                    {
                        location.ProtocolSupported = true;
                    }
                    else
                    {
                        location.ProtocolSupported = false;
                    }
                    Common.lstFavoriteLocation.Add(location);
                }

                if (location.IsCity)
                {
                    // The new icon is copied into the shared lists. When the city's country is
                    // open in city view, Cities is rebuilt so its row shows the change.
                    if (AtomModel.Cities.Any(x => x.Name == location.Name))
                    {
                        AtomModel.Cities.FirstOrDefault(x => x.Name == location.Name).FavImgSource = location.FavImgSource;
                        AtomModel.Cities.FirstOrDefault(x => x.Name == location.Name).IsFavorite = location.IsFavorite;
                        if (SelectedCountry != null && SelectedCountry.CountrySlug == location.CountrySlug)
                        {
                            var cities = AtomModel.Cities?.Where(x => x.CountrySlug == location.CountrySlug)?.ToList();
                            Cities = new BindableCollection<CityModel>(cities?.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));
                        }
                    }
                }
                else
                {
                    if (AtomModel.Countries.Any(x => x.Name == location.Name))
                    {
                        AtomModel.Countries.FirstOrDefault(x => x.Name == location.Name).FavImgSource = location.FavImgSource;
                        AtomModel.Countries.FirstOrDefault(x => x.Name == location.Name).IsFavorite = location.IsFavorite;
                    }

                }
                // Recents must match on name and on all five filter flags, so a recent stored
                // under different filters keeps its old icon.
                if (AtomModel.LocationsRecent.Any(x => x.Name == location.Name && x.AddedWithObfFilter == location.AddedWithObfFilter && x.AddedWithP2pFilter == location.AddedWithP2pFilter && x.AddedWithQRFilter == location.AddedWithQRFilter && x.AddedWithTorFilter == location.AddedWithTorFilter && x.AddedWithVirtualFilter == location.AddedWithVirtualFilter))
                {
                    AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == location.Name && x.AddedWithObfFilter == location.AddedWithObfFilter && x.AddedWithP2pFilter == location.AddedWithP2pFilter && x.AddedWithQRFilter == location.AddedWithQRFilter && x.AddedWithTorFilter == location.AddedWithTorFilter && x.AddedWithVirtualFilter == location.AddedWithVirtualFilter).FavImgSource = location.FavImgSource; ;
                    AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == location.Name && x.AddedWithObfFilter == location.AddedWithObfFilter && x.AddedWithP2pFilter == location.AddedWithP2pFilter && x.AddedWithQRFilter == location.AddedWithQRFilter && x.AddedWithTorFilter == location.AddedWithTorFilter && x.AddedWithVirtualFilter == location.AddedWithVirtualFilter).IsFavorite = location.IsFavorite;
                }

                // ResetFilters reapplies filters and search, then favourites, their count and
                // recents are rebound, and Common.SaveFavorites stores the list.
                ResetFilters();
                FavoriteLocationRecent = new BindableCollection<LocationModel>(Common.lstFavoriteLocation);
                FavoritesCount = FavoriteLocationRecent.Count.ToString();
                LocationsRecent = new BindableCollection<LocationModel>(AtomModel.LocationsRecent);

                if (ShowCities)
                {

                    // In city view with no country chosen, the country lists are rebuilt instead.
                    if (SelectedCountry == null || string.IsNullOrEmpty(SelectedCountry.CountrySlug))
                    {
                        SearchCountry();
                    }
                }
                ProcessFastestLocation();
                Common.SaveFavorites();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// apply filter on object
        /// </summary>
        /// <param name="location"></param>
        private void ApplyFilter(LocationModel location)
        {
            // Flags are cleared to null, not false, before stamping. With active filters [Tor,
            // P2P], Tor and P2P become true and the other three stay null. The active list is also
            // copied into ActiveFiltersWhenAdded; with no active filters, that list is left as it
            // was.
            location.AddedWithObfFilter = null;
            location.AddedWithP2pFilter = null;
            location.AddedWithQRFilter = null;
            location.AddedWithTorFilter = null;
            location.AddedWithVirtualFilter = null;
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (var filter in AtomModel.locationFilters)
                {
                    if (filter == LocationFilter.Obfuscate)
                        location.AddedWithObfFilter = true;
                    else if (filter == LocationFilter.P2P)
                        location.AddedWithP2pFilter = true;
                    else if (filter == LocationFilter.QR)
                        location.AddedWithQRFilter = true;
                    else if (filter == LocationFilter.Tor)
                        location.AddedWithTorFilter = true;
                    else if (filter == LocationFilter.Virtual)
                        location.AddedWithVirtualFilter = true;
                }
                location.ActiveFiltersWhenAdded = new List<LocationFilter>();
                location.ActiveFiltersWhenAdded.AddRange(AtomModel.locationFilters);
            }
        }

        private void ApplyFilter(CountryModel location)
        {
            // Same stamping for a country, without recording ActiveFiltersWhenAdded.
            location.AddedWithObfFilter = null;
            location.AddedWithP2pFilter = null;
            location.AddedWithQRFilter = null;
            location.AddedWithTorFilter = null;
            location.AddedWithVirtualFilter = null;
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {

                foreach (var filter in AtomModel.locationFilters)
                {
                    if (filter == LocationFilter.Obfuscate)
                        location.AddedWithObfFilter = true;
                    else if (filter == LocationFilter.P2P)
                        location.AddedWithP2pFilter = true;
                    else if (filter == LocationFilter.QR)
                        location.AddedWithQRFilter = true;
                    else if (filter == LocationFilter.Tor)
                        location.AddedWithTorFilter = true;
                    else if (filter == LocationFilter.Virtual)
                        location.AddedWithVirtualFilter = true;
                }

            }
        }


        private void ApplyFilter(CityModel location)
        {
            location.AddedWithObfFilter = null;
            location.AddedWithP2pFilter = null;
            location.AddedWithQRFilter = null;
            location.AddedWithTorFilter = null;
            location.AddedWithVirtualFilter = null;
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {

                foreach (var filter in AtomModel.locationFilters)
                {
                    if (filter == LocationFilter.Obfuscate)
                        location.AddedWithObfFilter = true;
                    else if (filter == LocationFilter.P2P)
                        location.AddedWithP2pFilter = true;
                    else if (filter == LocationFilter.QR)
                        location.AddedWithQRFilter = true;
                    else if (filter == LocationFilter.Tor)
                        location.AddedWithTorFilter = true;
                    else if (filter == LocationFilter.Virtual)
                        location.AddedWithVirtualFilter = true;
                }
            }
        }

        /// <summary>
        /// Update Fav Icon
        /// </summary>
        /// <param name="location"></param>
        /// <param name="favmodel"></param>
        /// <param name="IsForPendingItemRemoval"></param>
        private void CheckFilterForFavIcon(CountryModel location, LocationModel favmodel, bool IsForPendingItemRemoval)
        {
            // With active filters, a pending-removal call returns early when the favourite's five
            // flags equal the location's. Otherwise the icon is selected only when the call is not
            // for pending removal and IsAddedWithFilters accepts the active list.
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                if (IsForPendingItemRemoval)
                {
                    if (favmodel.AddedWithObfFilter == location.AddedWithObfFilter && favmodel.AddedWithP2pFilter == location.AddedWithP2pFilter && favmodel.AddedWithQRFilter == location.AddedWithQRFilter && favmodel.AddedWithTorFilter == location.AddedWithTorFilter && favmodel.AddedWithVirtualFilter == location.AddedWithVirtualFilter)
                        return;
                }
                var isAdded = !IsForPendingItemRemoval && favmodel.IsAddedWithFilters(AtomModel.locationFilters);
                if (isAdded)
                {
                    location.IsFavorite = true;
                    location.FavImgSource = Properties.Resources.FavoriteIconSelected; ;
                }
                else
                {
                    location.IsFavorite = false;
                    location.FavImgSource = Properties.Resources.FavoriteIconUnSelected; ;
                }
            }
            else
            {
                // With no active filters, a favourite stored without any filter flag marks the
                // country, one stored with filters but not P2P clears it, and one stored with P2P
                // leaves the icon unchanged.
                if (favmodel.AddedWithVirtualFilter != true &&
                favmodel.AddedWithTorFilter != true &&
                favmodel.AddedWithQRFilter != true &&
                favmodel.AddedWithP2pFilter != true &&
                favmodel.AddedWithObfFilter != true)
                {
                    location.IsFavorite = true;
                    location.FavImgSource = Properties.Resources.FavoriteIconSelected; ;
                }
                else if (favmodel.AddedWithP2pFilter != true)
                {
                    location.IsFavorite = false;
                    location.FavImgSource = Properties.Resources.FavoriteIconUnSelected; ;
                }
            }
        }

        public void ProcessFastestServer()
        {

            // Refreshes FastestCountry from the shared list, matched by name: latency is copied,
            // and the match becomes a favourite when any favourite carries its name. This step
            // never clears that flag.
            if (AtomModel.Countries != null && AtomModel.Countries.Count > 0)
            {
                if (FastestCountry != null)
                {
                    var matchingCountry = AtomModel.Countries.Where(x => x.Name == FastestCountry.Name).FirstOrDefault();
                    if (matchingCountry != null)
                    {
                        if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                        {
                            var locationCheck = Common.lstFavoriteLocation.Where(x => x.Name == matchingCountry.Name)?.FirstOrDefault();
                            if (locationCheck != null)
                            {
                                matchingCountry.IsFavorite = true;
                            }
                        }

                        FastestCountry.Latency = matchingCountry.Latency;
                        if (matchingCountry.IsFavorite)
                        {
                            FastestCountry.FavImgSource = Properties.Resources.FavoriteIconSelected;
                            FastestCountry.IsFavorite = true;
                            ConnectionStatus.IsFavorite = true;
                        }
                        else
                        {
                            FastestCountry.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                            FastestCountry.IsFavorite = false;
                            ConnectionStatus.IsFavorite = false;
                        }
                    }
                }
            }
            // FastestModel is rebuilt from FastestLocation's city, not from FastestCountry.
            // Setting it through the property raises its notification and the fastest-server
            // visibility flags.
            _fastestmodel = new BindableCollection<CityModel>();
            List<CityModel> _lstfastest = new List<CityModel>();
            if (FastestLocation != null)
            {
                _lstfastest.Add(FastestLocation.City);
            }
            FastestModel = new BindableCollection<CityModel>(_lstfastest);
            FastestModel.Select(c => { c.ShowPing = Common.UserSettings.IsShowPingValues; return c; }).ToList();

            // Runs only while neither connected nor connecting, so the status of a live connection
            // is not replaced.
            if (!AtomModel.IsConnected && !AtomModel.IsConnecting)
            {
                if (FastestCountry != null)
                {
                    var statusModel = new StatusModel();
                    statusModel.Country = FastestCountry.Name;
                    statusModel.CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connecting;
                    statusModel.IsFavorite = FastestCountry.IsFavorite;
                    if (FastestCountry != null)
                    {
                        statusModel.IsFastestServerAvailable = true;
                        statusModel.Flag = FastestCountry.Flag;
                    }
                    else
                    {
                        statusModel.IsFastestServerAvailable = false;
                    }
                    SetCountryCityFlag(statusModel);
                }

            }
        }

        public void ProcessFastestLocation()
        {
            // Same refresh for the fastest city: it is matched by name against the shared cities,
            // and its latency and favourite icon follow the match.
            if (AtomModel.Cities != null && AtomModel.Cities.Count > 0)
            {
                if (FastestLocation != null)
                {
                    var matchingCity = AtomModel.Cities.Where(x => x.Name == FastestLocation.City.Name).FirstOrDefault();
                    if (matchingCity != null)
                    {
                        if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                        {
                            var locationCheck = Common.lstFavoriteLocation.Where(x => x.Name == matchingCity.Name)?.FirstOrDefault();
                            if (locationCheck != null)
                            {
                                matchingCity.IsFavorite = true;
                            }
                        }
                        FastestLocation.City.Latency = matchingCity.Latency;
                        if (matchingCity.IsFavorite)
                        {
                            FastestLocation.City.FavImgSource = Properties.Resources.FavoriteIconSelected;
                            FastestLocation.City.IsFavorite = true;
                        }
                        else
                        {
                            FastestLocation.City.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                            FastestLocation.City.IsFavorite = false;
                        }
                    }
                }
            }
            _fastestmodel = new BindableCollection<CityModel>();
            List<CityModel> _lstfastest = new List<CityModel>();
            if (FastestLocation != null)
            {
                _lstfastest.Add(FastestLocation.City);
            }
            FastestModel = new BindableCollection<CityModel>(_lstfastest);
            FastestModel.Select(c => { c.ShowPing = Common.UserSettings.IsShowPingValues; return c; }).ToList();

            if (!AtomModel.IsConnected && !AtomModel.IsConnecting)
            {

                if (FastestLocation != null)
                {
                    var statusModel = new StatusModel();
                    // The status shows the location's Name as the country and its city's Name as
                    // the city. ConnectionStatus.IsFavorite follows the city's flag.
                    statusModel.Country = FastestLocation.Name;
                    statusModel.City = FastestLocation.City.Name;
                    statusModel.CurrentStatus = GARVAREN.Entity.Enums.CurrentStatus.Connecting;
                    statusModel.IsFavorite = FastestLocation.IsFavorite;
                    ConnectionStatus.IsFavorite = FastestLocation.City.IsFavorite;
                    if (FastestLocation != null)
                    {
                        statusModel.IsFastestServerAvailable = true;
                        statusModel.Flag = FastestLocation.Flag;
                    }
                    else
                    {
                        statusModel.IsFastestServerAvailable = false;
                    }
                    SetCountryCityFlag(statusModel);
                }

            }
        }

        #region interface - methods
        public void Disconnect()
        {
            try
            {
                // Flags are reset after the try as well, so they are cleared even when the service
                // call throws.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusDisconnecting;
                ConnectionStatus.ClearStatus();
                _atomService.Disconnect(true);
            }
            catch (Exception)
            {
            }

            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            AtomModel.ConnectedTo = ConnectedTo.Connect;
            ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
            OnFav = false;
            txtLocationSearchBar = !OnFav;
        }
        public async void Cancel()
        {
            try
            {
                // Runs once per attempt: IsCancelled stays true until a connect method resets it,
                // so extra clicks do nothing. The previous ConnectedTo is kept in LastConnectedTo
                // before being reset.
                if (!AtomModel.IsCancelled)
                {
                    ConnectionStatus.IsConnecting = false;
                    ConnectionStatus.IsConnected = false;
                    ConnectionStatus.CurrentStatus = Properties.Resources.ConnectionStatusCancelling;
                    ConnectionStatus.ClearStatus();
                    AtomModel.LastConnectedTo = AtomModel.ConnectedTo;
                    AtomModel.ConnectedTo = ConnectedTo.Connect;
                    ConnectionStatus.ConnectedTo = ConnectedTo.Connect;
                    AtomModel.IsCancelled = true;
                    _atomService.Cancel();
                    // After a one-second pause, a connection that completed despite the cancel is
                    // disconnected.
                    await Task.Delay(1000);
                    if (AtomModel.IsConnected)
                    {
                        _atomService.Disconnect(true);
                    }
                }
            }
            catch (Exception)
            {
                ConnectionStatus.ClearStatus();
            }
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            OnFav = false;
            txtLocationSearchBar = !OnFav;
        }
        public void MarkRemoveFavoritesFromPendingList()
        {
            // Each pending name toggles the first recent entry with that name, using the "Recent"
            // source so its stored filter flags are kept. A copy of the list is iterated, and
            // afterwards the list is replaced by an empty one, so names with no recent entry are
            // dropped too.
            if (AtomModel.PendingToMarkFavorite != null && AtomModel.PendingToMarkFavorite.Any())
            {
                foreach (var locname in AtomModel.PendingToMarkFavorite.ToList())
                if (!string.IsNullOrEmpty(locname) && AtomModel.LocationsRecent.Any(x => x.Name == locname))
                {

                    var loc = AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == locname);
                    MarkRemoveFavorites(loc);
                }
            }
            AtomModel.PendingToMarkFavorite = new List<string>();
        }

        /// <summary>
        /// Returns selected tab for city and country side panels
        /// </summary>
        /// <param name="city"></param>
        /// <returns></returns>
        internal GARVAREN.Entity.Enums.SelectedInterfaceScreen GetSelectedInterfaceScreenForCity(CityModel city, ConnectedTo connectedTo, out ConnectedTo connectedToType)
        {
            // Also rewrites AtomModel.ConnectedTo. Recent and favourite values are kept; otherwise
            // it becomes City when search text is present, and Location when not. For example,
            // Fastest with search text gives City on the Location screen. A city from the
            // dashboard's recent box is reported on the Recent screen either way, and the incoming
            // connectedTo argument is only overwritten.
            SelectedInterfaceScreen interfaceScreenType;
            if (!city.FromTrayIcon)
            {
                AtomModel.ConnectedTo = AtomModel.ConnectedTo == ConnectedTo.RecentLocation || AtomModel.ConnectedTo == ConnectedTo.FavoriteLocation ? AtomModel.ConnectedTo : IsFilter ? ConnectedTo.City : ConnectedTo.Location;
                interfaceScreenType = SelectedInterfaceScreen.Location;
                // set here only: a city from the tray keeps RecentLocation
                connectedTo = AtomModel.ConnectedTo;
            }
            else
            {
                connectedTo = ConnectedTo.RecentLocation;
                interfaceScreenType = SelectedInterfaceScreen.Dashboard;
            }
            if (city.IsFromDashboardRecentBox)
            {
                interfaceScreenType = SelectedInterfaceScreen.Recent;
            }
            connectedToType = connectedTo;
            return interfaceScreenType;
        }

        /// <summary>
        /// Returns selected tab for city and country side panels
        /// </summary>
        /// <param name="country"></param>
        /// <returns></returns>
        internal GARVAREN.Entity.Enums.SelectedInterfaceScreen GetSelectedInterfaceScreenForCountry(CountryModel country, ConnectedTo connectedTo, out ConnectedTo connectedToType)
        {
            // Same rules as the city version, except that a null or recommended country reports
            // Fastest on the Location screen without touching AtomModel.ConnectedTo.
            SelectedInterfaceScreen interfaceScreenType;
            if (country != null && !country.IsRecommendedCountry)
            {
                if (!country.FromTrayIcon)
                {
                    AtomModel.ConnectedTo = AtomModel.ConnectedTo == ConnectedTo.RecentLocation || AtomModel.ConnectedTo == ConnectedTo.FavoriteLocation ? AtomModel.ConnectedTo : IsFilter ? ConnectedTo.City : ConnectedTo.Location;
                    interfaceScreenType = SelectedInterfaceScreen.Location;
                    // set here only: a country from the tray keeps RecentLocation, the recommended one Fastest
                    connectedTo = AtomModel.ConnectedTo;
                }
                else
                {
                    interfaceScreenType = SelectedInterfaceScreen.Dashboard;
                    connectedTo = ConnectedTo.RecentLocation;
                }
            }
            else
            {
                connectedTo = ConnectedTo.Fastest;
                interfaceScreenType = SelectedInterfaceScreen.Location;
            }
            if (country != null && country.IsFromDashboardRecentBox)
            {
                interfaceScreenType = SelectedInterfaceScreen.Recent;
            }
            connectedToType = connectedTo;
            return interfaceScreenType;
        }

        #endregion

        public async void RefreshPing()
        {
            // Forces a full reload by setting ReloadLocations, so ViewLoaded empties the lists and
            // refetches countries with fresh ping values; ping visibility is reapplied afterwards.
            Common.ReloadLocations = true;
            await ViewLoaded();
            SelectLocationWithPingValues();
        }

        #region Sort By Options
        public void SortOptionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // Uses the newly selected item's text when it is not blank, and otherwise falls back
            // to SelectedSortingOption. A blank result sorts nothing.
            var sortingValue = args?.AddedItems != null && args?.AddedItems?.Count > 0 && args != null && args?.AddedItems[0]?.ToString()?.IsStringNotNullorEmptyorWhitespace() == true ? args?.AddedItems[0].ToString() : SelectedSortingOption;
            if (sortingValue.IsStringNotNullorEmptyorWhitespace())
                SortLocation(sortingValue);
        }
        private void SortLocation(string sortingValue)
        {
            try
            {
                // Compares the value with the localized alphabet and popularity labels; any other
                // value leaves the order as it is but is still saved as LastSortedOption. It sorts
                // the current Countries, so a search or filter already applied is kept.
                if (Countries == null)
                {
                    return;
                }
                var countries = Countries;
                if (sortingValue.Equals(Properties.Resources.SortByAlphabet))
                {
                    AutomationId = "Tbx_SortbyAlphabet";
                    Countries = new BindableCollection<CountryModel>(countries.OrderBy(y => y.Name));
                }
                else if (sortingValue.Equals(Properties.Resources.SortByPopularity))
                {
                    AutomationId = "Tbx_Sort by Popularity";
                    Countries = new BindableCollection<CountryModel>(countries.OrderBy(y => y.Rank));
                }
                Common.UserSettings.LastSortedOption = sortingValue;
                Common.SaveSettings();
            }
            catch (Exception)
            {

            }
        }
        private void SortByDefaultLocation()
        {
            // Puts countries in Rank order and stores popularity both as the dropdown label and as
            // the saved option.
            try
            {
                if (Countries == null)
                {
                    return;
                }
                var sortingValue = Properties.Resources.SortByPopularity;
                var countries = Countries;
                Countries = new BindableCollection<CountryModel>(countries.OrderBy(y => y.Rank));
                SelectedSortingOption = sortingValue;
                Common.UserSettings.LastSortedOption = sortingValue;
                Common.SaveSettings();
            }
            catch (Exception)
            {

            }
        }
        private void RestoredLastSortingOrder()
        {
            try
            {
                // Only acts when a sort option was saved; it reapplies that order and shows its
                // label in the dropdown.
                if (Common.UserSettings.LastSortedOption.IsStringNotNullorEmptyorWhitespace())
                {
                    SortLocation(Common.UserSettings.LastSortedOption);
                    SelectedSortingOption = Common.UserSettings.LastSortedOption;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Show Account Dialog
        private void ShowAccountDialog(string message)
        {
            // Picks one of two expiry dialogs from a Common account flag. Choosing the secondary
            // button publishes a request to switch accounts.
            MessageBoxResponse response = MessageBoxResponse.Primary;
            if (Common.IsGigaNews)
            {
                response = ShowGigaNewsAccountExpiredMessage(message);
            }
            else
            {
                response = ShowAccountExpiredMessage(message);
            }

            if (response == MessageBoxResponse.Secondary)
            {
                _events.PublishOnUIThread(new OnShowSwitchAccountRequest());
            }
        }
        #endregion

        public void Handle(OnUpdateDedicatedIP message)
        {
            // Reading ShowDedicatedIP recomputes it from the profile, and writing it back only
            // raises the change notification. BindDedicatedIp then rebuilds the row in the
            // background.
            var _showDedicatedIP = ShowDedicatedIP;
            ShowDedicatedIP = _showDedicatedIP;
            BindDedicatedIp();
        }

        /// <summary>
        /// Each server-type field is initialised from user settings when the instance is built.
        /// Every assignment saves settings again, even when the value is unchanged.
        /// </summary>
        bool _IsAllServers = Common.UserSettings.AllServers;
        public bool IsAllServers
        {
            get { return _IsAllServers; }
            set
            {
                _IsAllServers = value;
                // Turning All on closes the back-to-city button; turning it off leaves that button
                // as it is.
                ShowBackToCity = value == false && ShowBackToCity;
                NotifyOfPropertyChange(() => IsAllServers);
                Common.UserSettings.AllServers = _IsAllServers;
                Common.SaveSettings();
            }
        }

        string _favoritesCount = "0";
        public string FavoritesCount
        {
            get
            {
                // Formats the tab label, so a stored "3" reads as the label followed by " (3)".
                return GARVAREN.App.Properties.Resources.FavoritesTabLabel + " (" + _favoritesCount + ")";
            }
            set
            {
                _favoritesCount = value;
                NotifyOfPropertyChange(() => FavoritesCount);
            }
        }

        public void Favorites()
        {
            // Clearing Filter may rebuild the lists through SearchCountry before the favourites
            // view is shown.
            Filter = string.Empty;
            txtLocationSearchBar = false;

            ShowCities = false;
            ShowCountries = false;
            ShowFavorites = true;
            ShowBackToCity = false;
        }

        public void RecentLocation()
        {
            Filter = string.Empty;
            txtLocationSearchBar = false;

            ShowCities = false;
            ShowCountries = false;
            ShowBackToCity = false;
            // Unlike Favorites, this also clears IsAllServers, which saves the setting.
            IsAllServers = false;
            ShowFavorites = false;
        }

        public void AllServers()
        {
            // Resets the filters to one entry: P2P when IsP2PServers is set, and All otherwise.
            // With P2P off, checkForAllServerfilter empties [All], all specific flags go false and
            // IsAllServers ends true. With P2P on, the list ends as [P2P], IsP2PServers ends true
            // after briefly being set false, and IsAllServers ends false.
            txtLocationSearchBar = true;
            ShowFavorites = false;
            ShowCountries = true;
            Filter = string.Empty;
            IsLocationRecent = false;
            AtomModel.locationFilters = new List<LocationFilter>();
            var filter = LocationFilter.All;
            if (IsP2PServers)
                filter = LocationFilter.P2P;
            AtomModel.locationFilters.Add(filter);
            SetUIProperties(LocationFilter.All, true);
            SetUIProperties(filter, true);
            ResetFilters(isFilterEvent: true);
        }

        /// <summary>
        /// set ui properties
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="value"></param>
        private void SetUIProperties(LocationFilter filter, bool value)
        {
            // IsAllServers first follows the list. It is true only when a specific filter was just
            // removed and nothing is left, for example turning Tor off when it was the only
            // filter. The switch then sets the flag for the changed filter, and All sets every
            // specific flag to the opposite of value.
            checkForAllServerfilter();
            var count = AtomModel.locationFilters.Count;
            if (filter != LocationFilter.All && count <= 0)
            {
                IsAllServers = true;
            }
            else
            {
                IsAllServers = false;
            }

            switch (filter)
            {
                case LocationFilter.All:
                    IsTorServers = !value;
                    IsP2PServers = !value;
                    IsObfuscatedServers = !value;
                    IsQuantumServers = !value;
                    IsVirtualServers = !value;
                    IsAllServers = value;
                    break;
                case LocationFilter.Obfuscate:
                    IsObfuscatedServers = value;
                    break;
                case LocationFilter.Tor:
                    IsTorServers = value;
                    break;
                case LocationFilter.P2P:
                    IsP2PServers = value;
                    break;
                case LocationFilter.QR:
                    IsQuantumServers = value;
                    break;
                case LocationFilter.Virtual:
                    IsVirtualServers = value;
                    break;
                default:
                    break;
            }
        }
        bool _IsTorServers = Common.UserSettings.TorServer;
        public bool IsTorServers
        {
            get { return _IsTorServers; }
            set
            {
                _IsTorServers = value;
                NotifyOfPropertyChange(() => IsTorServers);
                Common.UserSettings.TorServer = _IsTorServers;
                Common.SaveSettings();
            }
        }

        public void TorServers()
        {
            // Toggles Tor in the active list, syncs its flag and IsAllServers, then ResetFilters
            // runs the search again with the new list.
            if (AtomModel.locationFilters.Contains(LocationFilter.Tor))
            {
                AtomModel.locationFilters.Remove(LocationFilter.Tor);
                SetUIProperties(LocationFilter.Tor, false);
            }
            else
            {
                AtomModel.locationFilters.Add(LocationFilter.Tor);
                SetUIProperties(LocationFilter.Tor, true);
            }

            ResetFilters(isFilterEvent: true);
        }

        bool _IsVirtualServers = Common.UserSettings.VirtualServer;
        public bool IsVirtualServers
        {
            get { return _IsVirtualServers; }
            set
            {
                _IsVirtualServers = value;
                NotifyOfPropertyChange(() => IsVirtualServers);
                Common.UserSettings.VirtualServer = _IsVirtualServers;
                Common.SaveSettings();
            }
        }

        public void VirtualServers()
        {
            // Same toggle for the virtual filter: it is removed when present and added otherwise,
            // then the lists are rebuilt.
            if (AtomModel.locationFilters.Contains(LocationFilter.Virtual))
            {
                AtomModel.locationFilters.Remove(LocationFilter.Virtual);
                SetUIProperties(LocationFilter.Virtual, false);
            }
            else
            {
                AtomModel.locationFilters.Add(LocationFilter.Virtual);
                SetUIProperties(LocationFilter.Virtual, true);
            }

            ResetFilters(isFilterEvent: true);
        }

        bool _IsQuantumServers = Common.UserSettings.QRServer;
        public bool IsQuantumServers
        {
            get { return _IsQuantumServers; }
            set
            {
                _IsQuantumServers = value;
                NotifyOfPropertyChange(() => IsQuantumServers);
                Common.UserSettings.QRServer = _IsQuantumServers;
                Common.SaveSettings();
            }
        }

        public void QuantumServers()
        {
            // Same toggle for the QR filter, which drives IsQuantumServers.
            if (AtomModel.locationFilters.Contains(LocationFilter.QR))
            {
                AtomModel.locationFilters.Remove(LocationFilter.QR);
                SetUIProperties(LocationFilter.QR, false);
            }
            else
            {
                if (!AtomModel.locationFilters.Contains(LocationFilter.QR))
                    AtomModel.locationFilters.Add(LocationFilter.QR);
                SetUIProperties(LocationFilter.QR, true);
            }

            ResetFilters(isFilterEvent: true);
        }

        bool _IsP2PServers = Common.UserSettings.P2PServer;
        public bool IsP2PServers
        {
            get { return _IsP2PServers; }
            set
            {
                // Also copies the value into P2PServersFilter, so the dialog's staged value starts
                // from the applied one. Turning it on closes the back-to-city button.
                _IsP2PServers = value;
                P2PServersFilter = value;
                ShowBackToCity = value == false && ShowBackToCity;
                NotifyOfPropertyChange(() => IsP2PServers);
                Common.UserSettings.P2PServer = _IsP2PServers;
                Common.SaveSettings();
            }
        }

        /// <summary>
        /// Holding value for P2P Server in filter property
        /// </summary>
        bool _P2PServersFilter;
        /// <summary>
        /// Staged P2P choice for the filter panel. FiltersApplied copies it into IsP2PServers, and
        /// FiltersCanceled copies the applied value back.
        /// </summary>
        public bool P2PServersFilter
        {
            get { return _P2PServersFilter; }
            set
            {
                _P2PServersFilter = value;
                NotifyOfPropertyChange(() => P2PServersFilter);
            }
        }

        public void P2PServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter.P2P))
            {
                AtomModel.locationFilters.Remove(LocationFilter.P2P);
                SetUIProperties(LocationFilter.P2P, false);
            }
            else
            {
                if (!AtomModel.locationFilters.Contains(LocationFilter.P2P))
                    AtomModel.locationFilters.Add(LocationFilter.P2P);
                SetUIProperties(LocationFilter.P2P, true);
            }
            ResetFilters(isFilterEvent: true);
        }

        public void FiltersApplied()
        {
            // Commits the staged P2P choice and rebuilds the filters through AllServers, which
            // drops the other specific filters, so the list ends as [P2P] or empty.
            IsP2PServers = P2PServersFilter;
            AllServers();
            IsShowFilters = false;
        }

        public void FiltersCanceled()
        {
            P2PServersFilter = IsP2PServers;
            IsShowFilters = false;
        }

        bool _IsObfuscatedServers = Common.UserSettings.ObfuscatedServer;
        public bool IsObfuscatedServers
        {
            get { return _IsObfuscatedServers; }
            set
            {
                _IsObfuscatedServers = value;
                NotifyOfPropertyChange(() => IsObfuscatedServers);
                Common.UserSettings.ObfuscatedServer = _IsObfuscatedServers;
                Common.SaveSettings();
            }
        }

        public void ObfuscatedServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter.Obfuscate))
            {
                AtomModel.locationFilters.Remove(LocationFilter.Obfuscate);
                SetUIProperties(LocationFilter.Obfuscate, false);
            }
            else
            {
                if (!AtomModel.locationFilters.Contains(LocationFilter.Obfuscate))
                    AtomModel.locationFilters.Add(LocationFilter.Obfuscate);
                SetUIProperties(LocationFilter.Obfuscate, true);
            }

            ResetFilters(isFilterEvent: true);
        }

        private void ResetFilters(bool isFilterEvent = false)
        {
            // With active filters, only an All entry does anything here, rebuilding Countries by
            // Rank; specific filters are applied later by SearchCountry. With no filters,
            // favourite icons are first recalculated from the favourites list.
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (var filter in AtomModel.locationFilters.Distinct().ToList())
                {
                    switch (filter)
                    {
                        case LocationFilter.All:
                            Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank));
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {

                HandleFavIcon(Common.lstFavoriteLocation, AtomModel.Countries, false);
                Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank));
            }
            // SearchCountry produces the final lists, and the favourites tab label is then
            // refreshed from the bound favourites.
            SearchCountry();
            FavoritesCount = FavoriteLocationRecent.Count.ToString();
        }

        /// <summary>
        /// update fav icons
        /// </summary>
        /// <param name="lstmodel"></param>
        /// <param name="lstcnmodel"></param>
        /// <param name="IsForPendingItemRemoval"></param>
        private void HandleFavIcon(List<LocationModel> lstmodel, List<CountryModel> lstcnmodel, bool IsForPendingItemRemoval = false)
        {
            // Favourites are grouped by name; city entries and names with no matching country are
            // skipped. Within a group, the first entry that leaves its country marked favourite
            // ends the loop. A Tor-stored entry followed by a filterless one ends as favourite:
            // the first clears the icon, the second sets it and stops the loop.
            var items = lstmodel.GroupBy(x => x.Name).ToList();
            foreach (var favItem in items)
            {
                foreach (var item in favItem.AsEnumerable())
                {
                    var country = lstcnmodel.Where(x => x.Name == item.Name)?.FirstOrDefault();
                    if (country != null && !item.IsCity)
                    {
                        CheckFilterForFavIcon(country, item, IsForPendingItemRemoval);
                        if (country.IsFavorite)
                        {
                            break;
                        }
                    }

                }
            }
        }

        private void checkForAllServerfilter()
        {
            // A list holding only All counts as no filters and is replaced by a new empty list;
            // [All, Tor] is left alone.
            if (AtomModel.locationFilters.Count == 1 && AtomModel.locationFilters.Contains(LocationFilter.All))
            {
                AtomModel.locationFilters = new List<LocationFilter>();
            }
        }

        /// <summary>
        /// apply filter on list
        /// </summary>
        /// <param name="countries"></param>
        /// <returns></returns>
        private BindableCollection<CountryModel> applyFilterOnCountrySearch(BindableCollection<CountryModel> countries)
        {
            // Builds a System.Linq.Dynamic.Core predicate from the active filters joined with And,
            // so "IsP2P=true And IsTorServer=true" for [P2P, Tor], and a country must have every
            // selected type. With no countries or no filters the input comes back unchanged;
            // otherwise a new collection is returned.
            StringBuilder sb = new StringBuilder();
            if (countries != null && countries.Count > 0 && AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (var filter in AtomModel.locationFilters.Distinct().ToList())
                {
                    if (AtomModel.locationFilters.First() != filter)
                        sb.Append(" And ");
                    switch (filter)
                    {
                        case LocationFilter.Obfuscate:
                            sb.Append("IsObfuscatedServer=true");
                            break;
                        case LocationFilter.P2P:
                            sb.Append("IsP2P=true");
                            break;
                        case LocationFilter.QR:
                            sb.Append("IsQrServer=true");
                            break;
                        case LocationFilter.Tor:
                            sb.Append("IsTorServer=true");
                            break;
                        case LocationFilter.Virtual:
                            sb.Append("IsVirtual=true");
                            break;
                        case LocationFilter.Favorite:
                            sb.Append("IsFavorite=true");
                            break;
                        default:
                            break;
                    }
                }
                countries = new BindableCollection<CountryModel>(countries.AsQueryable().Where(sb.ToString()).ToList());
            }
            return countries;
        }
        private BindableCollection<CityModel> applyFilterOnCitySearch(BindableCollection<CityModel> cities)
        {
            // Same predicate building for cities, without the favourite clause.
            StringBuilder sb = new StringBuilder();
            if (cities != null && cities.Count > 0 && AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (var filter in AtomModel.locationFilters.Distinct().ToList())
                {
                    if (AtomModel.locationFilters.First() != filter)
                        sb.Append(" And ");
                    switch (filter)
                    {
                        case LocationFilter.Obfuscate:
                            sb.Append("IsObfuscatedServer=true");
                            break;
                        case LocationFilter.P2P:
                            sb.Append("IsP2P=true");
                            break;
                        case LocationFilter.QR:
                            sb.Append("IsQrServer=true");
                            break;
                        case LocationFilter.Tor:
                            sb.Append("IsTorServer=true");
                            break;
                        case LocationFilter.Virtual:
                            sb.Append("IsVirtual=true");
                            break;
                        default:
                            break;
                    }
                }
                cities = new BindableCollection<CityModel>(cities.AsQueryable().Where(sb.ToString()).ToList());
            }
            return cities;
        }

        public void Handle(OnClearPreference obj)
        {
            try
            {
                // Clears every server-type flag, saving each one, and resets the dropdown label to
                // popularity. LastSortedOption itself is not changed here. AllServers then
                // rebuilds the filter list, which ends empty.
                if (obj.ClearCountryViewModelProps)
                {
                    IsObfuscatedServers = false;
                    IsTorServers = false;
                    IsP2PServers = false;
                    IsVirtualServers = false;
                    IsQuantumServers = false;
                    IsAllServers = true;
                    SelectedSortingOption = Properties.Resources.SortByPopularity;

                    AllServers();
                }
            }
            catch (Exception)
            {

            }
        }

        public void Handle(ShowP2PLocations message)
        {
            // Turns P2P on, rebuilds the filter list as [P2P], and publishes a NavigateToRequest
            // naming this view model's type without awaiting it.
            IsP2PServers = true;
            AllServers();
            _events.PublishOnUIThreadAsync(new NavigateToRequest() { ViewModelType = GetType() });
        }

        public void ExpandCountries()
        {
            // Toggles the country list only. ServerByCountry and DedicatedServers below switch
            // between the country and city lists.
            ShowCountries = !ShowCountries;
        }

        public void ServerByCountry()
        {
            ShowCities = false;
            ShowCountries = true;
        }

        public void DedicatedServers()
        {
            ShowCities = true;
            ShowCountries = false;
        }
    }
}
