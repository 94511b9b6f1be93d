/*
 * Data for one map place: address parts, a location string, a display title, and an icon name and
 * color; the string properties start as null.
 */
namespace NormeDor.Models
{
    public class Placemark
    {
        public string CountryName { get; set; }
        public string AdminArea { get; set; }
        public string Thoroughfare { get; set; }
        public string Locality { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Title { get; set; }
        public string IconName { get; set; }
        public Xamarin.Forms.Color IconColor { get; set; }
    }
}
