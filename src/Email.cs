/*
 * Mail record with a key, subject, body, recipient text, module key and active flag, which
 * EmailService both reads and posts.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class Email
    {
        public string Key { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string AddressesTO { get; set; }
        public string ModuleKey { get; set; }
        public bool Active { get; set; }
    }
}
