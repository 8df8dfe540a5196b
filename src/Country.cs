/*
 * Two shapes of a country record: Country with an int id, hash and active flag, and Pais with a
 * name and hash held as strings.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class Country
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Hash { get; set; }
        public int Active { get; set; }
    }

    public class Pais
    {
        public string nombre_pais { get; set; }
        public string hash_pais { get; set; }
    }
}
