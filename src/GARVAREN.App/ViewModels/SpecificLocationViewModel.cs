/*
 * Lets the user pick an auto-connect location from a two-level list. On activation it fills the
 * shared AtomModel country and city caches if they are empty, then shows the countries sorted by
 * name. ShowCities narrows the city list to one country, and BackToCountry empties it again.
 * Picking a country or a city turns it into a LocationModel, saves it in the user settings,
 * publishes it and closes the dialog with true. CloseButton closes with false and saves nothing.
 */
using System.Linq;
using Caliburn.Micro;
using GARVAREN.App.Extension;
using GARVAREN.App.Models;
using GARVAREN.Entity.Models;
using GARVAREN.Service.Contracts;
using GARVAREN.Service.Helper;

namespace GARVAREN.App.ViewModels
{
    /// <summary>
    /// Settings' dialog for the location to auto-connect to: a country, or one of its cities. The choice is kept
    /// as Common.UserSettings.AutoConnectSelectedLocation and told with OnSelectSpecificLocation.
    /// </summary>
    public class SpecificLocationViewModel : Screen
    {
        private readonly IAtomService _atomService;
        private readonly IEventAggregator _events;
        private BindableCollection<CountryModel> _countries = new BindableCollection<CountryModel>();
        private BindableCollection<CityModel> _cities = new BindableCollection<CityModel>();
        private bool _onLoad;

        public SpecificLocationViewModel(IAtomService atomService, IEventAggregator events)
        {
            _atomService = atomService;
            _events = events;
        }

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
        /// The cities of the country whose cities were asked for; empty until then.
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

        /// <summary>
        /// True while the locations load.
        /// </summary>
        public bool OnLoad
        {
            get { return _onLoad; }
            set
            {
                _onLoad = value;
                NotifyOfPropertyChange(() => OnLoad);
            }
        }

        protected override async void OnActivate()
        {
            OnLoad = true;
            // Each list is fetched only when its cache is null or empty, so later openings of the
            // dialog reuse it; string.Empty is passed as the protocol.
            if (AtomModel.Countries == null || AtomModel.Countries.Count == 0)
            {
                AtomModel.Countries = await _atomService.GetCountriesWithPingByProtocol(string.Empty);
            }
            if (AtomModel.Cities == null || AtomModel.Cities.Count == 0)
            {
                AtomModel.Cities = await _atomService.GetCitiesByProtocol(string.Empty);
            }
            // A new collection replaces the old one, so the view rebinds through the property
            // change.
            Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(x => x.Name));
            OnLoad = false;
        }

        public void ShowCities(CountryModel country)
        {
            // Needs AtomModel.Cities to be filled by OnActivate; cities are matched to the country
            // by CountrySlug and sorted by name.
            Cities = new BindableCollection<CityModel>(AtomModel.Cities.Where(x => x.CountrySlug == country.CountrySlug).OrderBy(x => x.Name));
        }

        public void BackToCountry()
        {
            Cities = new BindableCollection<CityModel>();
        }

        public void SelectCountry(CountryModel country)
        {
            var location = new LocationModel();
            country.CopyProperties(location);
            Select(location);
        }

        public void SelectCity(CityModel city)
        {
            var location = new LocationModel();
            city.CopyProperties(location);
            // Unlike a country choice, a city sets IsCity and keeps the CityModel itself in City.
            location.IsCity = true;
            location.City = city;
            Select(location);
        }

        public void CloseButton()
        {
            TryClose(false);
        }

        private void Select(LocationModel location)
        {
            // The setting is saved before the message goes out, so a handler reading
            // Common.UserSettings already sees the new location.
            Common.UserSettings.AutoConnectSelectedLocation = location;
            Common.SaveSettings();
            _events.PublishOnUIThread(new OnSelectSpecificLocation { SelectedLocation = location.DisplayNameWithSlug, SelectedLocationFlag = location.Flag });
            TryClose(true);
        }
    }
}
