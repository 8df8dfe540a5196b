/*
 * Activation record pairing an email with an integer code and a creation time.
 */
using System;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class UserActivation
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public int Code { get; set; }
        public DateTime Creado { get; set; }
    }
}
