/*
 * Checks how ErrorLog copies an exception's message, inner message and method name. Also checks
 * when it rewrites the parameters string as JSON.
 */
using System;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using Xunit;

namespace Tickets.Tests
{
    public class ErrorLogTests
    {
        [Fact]
        public void MethodParametersBecomeJsonOnlyWhenNotAlreadyBraced()
        {
            var ex = new Exception("fuera", new Exception("dentro"));

            var sinParametros = new ErrorLog(ex, "SendIncident");
            Assert.Null(sinParametros.MethodParameters);
            Assert.Equal("fuera", sinParametros.Message);
            Assert.Equal("dentro", sinParametros.InnerException);
            Assert.Equal("SendIncident", sinParametros.MethodName);

            // An unbraced string gains braces, single quotes become double quotes, and True/False
            // become lowercase. An already braced string is kept exactly as given.
            Assert.Equal("{a: \"x\", b: true, c: false}", new ErrorLog(ex, "TomaFoto", "a: 'x', b: True, c: False").MethodParameters);
            Assert.Equal("{'a': True}", new ErrorLog(ex, "TomaFoto", "{'a': True}").MethodParameters);
        }
    }
}
