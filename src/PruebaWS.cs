/*
 * Plain data holder for an id, a name, a category and a float price.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class PruebaWS
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public float Price { get; set; }
    }
}
