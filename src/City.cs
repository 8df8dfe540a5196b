/*
 * Two shapes of a city record: City carries numeric field, territory and country ids with an int
 * hash and active flag, while Ciudad holds only a name and hash as strings.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class City
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int FieldId { get; set; }
        public int TerritoryId { get; set; }
        public int CountryId { get; set; }
        public int Hash { get; set; }
        public int Active { get; set; }
    }

    public class Ciudad
    {
        public string nombre_ciudad { get; set; }
        public string hash_ciudad { get; set; }
    }
}
