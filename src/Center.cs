/*
 * Two shapes of a center record: Center carries numeric ids for its territory, field, country and
 * city plus an int hash and an int active flag, while Centro holds only a name and a hash, both as
 * strings.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class Center
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TerritoryId { get; set; }
        public int FieldId { get; set; }
        public int CountryId { get; set; }
        public int CityId { get; set; }
        public int Hash { get; set; }
        public int Active { get; set; }
    }

    public class Centro
    {
        public string nombre_centro { get; set; }
        public string hash_centro { get; set; }
    }
}
