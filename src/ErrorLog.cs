/*
 * Captures an exception's message, inner message, source, stack trace and local time, together
 * with the failing method's name and parameters. The result is the record that ErrorService posts
 * to the API.
 */
using System;

namespace MELRAVEX.WELLEVIO.Administration.Tickets.Mobile
{
    public class ErrorLog
    {
        #region Atributos

        public int Id { get; set; }
        public string LoggedUser { get; set; }
        public string Message { get; set; }
        public string InnerException { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Source { get; set; }
        public string StackTrace { get; set; }
        public string MethodName { get; set; }
        public string MethodParameters { get; set; }

        #endregion

        #region Constructores

        /// <summary>
        /// ex must be non-null, since its members are read unconditionally; only the inner
        /// exception is null-checked.
        /// </summary>
        public ErrorLog(Exception ex, string methodName, string methodParameters = null)
        {
            // Parameters not already starting with "{" are wrapped in braces and rewritten, so
            // id:'7', ok:True becomes {id:"7", ok:true}. Text that already starts with "{" is
            // stored untouched, and so is null or empty text.
            if (!string.IsNullOrEmpty(methodParameters) && !methodParameters.StartsWith("{"))
            {
                methodParameters = string.Format("{{{0}}}", methodParameters);
                methodParameters = ReplaceSerializeString(methodParameters);
            }

            // LoggedUser is always set to an empty string here.
            LoggedUser = "";
            Message = ex.Message;
            InnerException = ex.InnerException != null ? ex.InnerException.Message : null;
            TimeStamp = DateTime.Now;
            Source = ex.Source;
            StackTrace = ex.StackTrace;
            MethodName = methodName;
            MethodParameters = methodParameters;
        }

        #endregion

        #region Métodos

        private string ReplaceSerializeString(string serialize)
        {
            // The replacements are plain text swaps over the whole string, so "True" inside a
            // value, as in TrueName, is lowercased too.
            return serialize.Replace("'", "\"")
                .Replace("True", "true")
                .Replace("False", "false");
        }

        #endregion
    }
}
