using Develope.Config;
using Develope.Persistency;
using Develope.Helpers;
using Develope.Sites;
using Develope.Web.Services;
using GarraRex.Models.Import;
using System.Text.Json;

namespace GarraRex.Services
{
    /// <summary>
    /// The countries imported from ABF (staty), kept in App_Data/countries.json and keyed by the
    /// upper-case ISO code, with their names translated per site.
    /// </summary>
    public class CountryService
    {
        public static string CountriesJsonPath => Path.Combine(Develope.Environment.Current.CmsDataPhysicalPath, "countries.json");

        public static Dictionary<string, Staty_row> Countries { get; } = load();

        private readonly EditableService editableService;

        public CountryService(EditableService editableService)
        {
            this.editableService = editableService;
        }

        private static Dictionary<string, Staty_row> load()
        {
            if (!File.Exists(CountriesJsonPath))
                return new Dictionary<string, Staty_row>();
            return JsonSerializer.Deserialize<Dictionary<string, Staty_row>>(File.ReadAllText(CountriesJsonPath));
        }

        /// <summary>
        /// Fills each country's Translated with its name on every site, keyed by the site's
        /// lower-cased full name, through the site's labels.
        /// </summary>
        public void TranslateCountries()
        {
            var sites = PersistableStore.ReadAll<Site>(new Site("base").PersistFile).ToList();
            foreach (var country in Countries.Values)
            {
                country.Translated = sites.ToDictionary(it => it.FullName.ToLower(),
                    it => editableService.LabelValue("country-" + country.ISOCode.ToLower(), country.Jmeno_zeme, it.FullName, "front", true));
            }
        }

        /// <summary>
        /// The countries of the location type, ordered by their name on the site.
        /// </summary>
        public IEnumerable<Staty_row> GetCountries(DeliveryLocationType locationType, string siteName)
        {
            if (Countries.Values.Any(it => it.Translated == null))
                TranslateCountries();
            return Countries.Values.Where(it => it.DeliveryLocation == locationType)
                .OrderBy(it => it.Translated[siteName.ToLower()]).ToList();
        }
    }
}
