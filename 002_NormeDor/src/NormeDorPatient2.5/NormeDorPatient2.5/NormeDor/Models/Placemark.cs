namespace NormeDor.Models
{
    public class Placemark
    {
        public string CountryName { get; private set; }
        public string AdminArea { get; private set; }
        public string Thoroughfare { get; private set; }
        public string Locality { get; private set; }
        public string Name { get; private set; }
        public string Location { get; private set; }
        public string Title { get; private set; }
        public string IconName { get; private set; }
    }
}
