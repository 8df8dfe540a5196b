/*
 * Two shapes of a territory record: Territory with numeric field and country ids, an int hash and
 * an active flag, and Territorio with a name and hash as strings.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class Territory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int FieldId { get; set; }
        public int CountryId { get; set; }
        public int Hash { get; set; }
        public int Active { get; set; }
    }

    public class Territorio
    {
        public string nombre_territorio { get; set; }
        public string hash_territorio { get; set; }
    }
}
