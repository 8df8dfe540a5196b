/*
 * User record whose lower-case, underscored property names match JSON keys directly. Only id, name
 * and email are typed as strings. Every other member is typed as object, so any JSON value,
 * including null, can be stored there without a type mismatch.
 */
namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class UserInvgate
    {
        public string id { get; set; }
        public string name { get; set; }
        public object lastname { get; set; }
        public object username { get; set; }
        public string email { get; set; }
        public object other_email { get; set; }
        public object doc { get; set; }
        public object mobile { get; set; }
        public object office { get; set; }
        public object other { get; set; }
        public object fax { get; set; }
        public object address { get; set; }
        public object phone { get; set; }
        public object city { get; set; }
        public object country { get; set; }
        public object birthday { get; set; }
        public object company { get; set; }
        public object position { get; set; }
        public object department { get; set; }
        public object manager_id { get; set; }

    }
}
