using System.Linq;
using System.Threading.Tasks;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;
using Xunit;

namespace Tickets.Tests
{
    /// <summary>The app's service classes against the TicketsServer stand-in.</summary>
    public class ServiciosTests
    {
        public ServiciosTests()
        {
            // Sesion.Servidor is read only for its side effect, so the shared server is set up
            // before any service calls it.
            _ = Sesion.Servidor;
        }

        [Fact]
        public async Task CadaCatalogoTraeSoloLoDelPadreElegido()
        {
            var paises = await new CountryService().SelectCountries(1);
            Assert.Equal(new[] { "México", "Colombia" }, paises.Select(p => p.Name));
            // Children are requested by the parent's Hash, not its id, and the server maps each
            // hash back to an id with IdDe.
            var mexico = paises.First().Hash;

            var territorios = await new TerritoryService().SelectTerritories(mexico, 1);
            Assert.Equal(new[] { "Norte", "Sur" }, territorios.Select(t => t.Name));
            var norte = territorios.First().Hash;

            var ciudades = await new CityService().SelectCities(mexico, norte, 1);
            Assert.Equal(new[] { "Monterrey", "Saltillo" }, ciudades.Select(c => c.Name));

            // ciudades.Last() is Saltillo, and only one center belongs to Saltillo under Norte in
            // México.
            var centros = await new CenterService().SelectCenters(mexico, norte, ciudades.Last().Hash);
            Assert.Equal(new[] { "Obra Derramadero" }, centros.Select(c => c.Name));
        }

        [Fact]
        public async Task ElDominioDelCorreoDecide()
        {
            var dominios = new UserDomainService();
            Assert.Equal("true", await dominios.ValidateUserDomainEmail("luis@obra.example"));
            Assert.Equal("false", await dominios.ValidateUserDomainEmail("luis@otra.example"));
        }

        [Fact]
        public async Task SoloElUltimoCodigoGuardadoEsValido()
        {
            var activaciones = new UserActivationService();
            Assert.True(await activaciones.InsertUserActivation(new UserActivation { Email = "eva@obra.example", Code = 1111 }));
            // The second insert for the same address overwrites the first, because the server
            // keeps one code per email.
            Assert.True(await activaciones.InsertUserActivation(new UserActivation { Email = "eva@obra.example", Code = 2222 }));

            Assert.Equal("true", await activaciones.ValidateUserActivationCode("eva@obra.example", 2222));
            Assert.Equal("false", await activaciones.ValidateUserActivationCode("eva@obra.example", 1111));
            Assert.Equal("false", await activaciones.ValidateUserActivationCode("otra@obra.example", 2222));
        }

        [Fact]
        public async Task SinServidorLosServiciosRespondenVacio()
        {
            // Pointing RestUrl at an address with no server makes every call fail. The services
            // then answer with an empty list or "false" instead of throwing, and finally restores
            // the shared URL.
            var raiz = Helper.RestUrl;
            Helper.RestUrl = Sesion.RaizLibre();
            try
            {
                Assert.Empty(await new CountryService().SelectCountries(1));
                Assert.Equal("false", await new UserDomainService().ValidateUserDomainEmail("luis@obra.example"));
            }
            finally
            {
                Helper.RestUrl = raiz;
            }
        }
    }
}
