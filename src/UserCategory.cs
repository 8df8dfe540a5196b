/*
 * Category option with a nullable hash and an Active value held as text.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class UserCategory
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public int? Hash { get; set; }
        public string Active { get; set; }
    }
}
