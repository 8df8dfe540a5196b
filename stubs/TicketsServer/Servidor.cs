// Stands in for the three web APIs the app calls, which cannot be had here: the tickets API
// (/tickets/), the utilities API (/utilities/) and the help-desk API (/helpdesk/). It serves only
// the routes the app calls, from seed.json and from what the app sends it, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace TicketsServer
{
    public record Correo(string Key, string Subject, string Body, string AddressesTO, string ModuleKey);
    public record Error(string LoggedUser, string Message, string InnerException, string MethodName, string MethodParameters, DateTime TimeStamp);
    public record Activacion(string Email, int Code);
    public record Usuario(int Id, string Username, string Name, string Lastname, string Email);
    public record Adjunto(string Nombre, byte[] Contenido);

    public class Ticket
    {
        public int Id;
        public string Titulo, Descripcion;
        public int Categoria, Cliente;
        public DateTime Creado;
        public string Estado = "Nuevo";
        public List<Adjunto> Adjuntos = new List<Adjunto>();
        public Dictionary<string, string> Campos = new Dictionary<string, string>();
    }

    /// <summary>What the server holds: its seed data and what the app has sent it.</summary>
    public class Almacen
    {
        public JsonObject Semilla = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
        public Dictionary<string, int> Codigos = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public List<Correo> Enviados = new List<Correo>();
        public List<Error> Errores = new List<Error>();
        public List<Usuario> Usuarios = new List<Usuario>();
        public List<Ticket> Tickets = new List<Ticket>();

        public JsonArray Lista(string nombre, Func<JsonNode, bool> filtro) =>
            new JsonArray(Semilla[nombre].AsArray().Where(filtro).Select(x => x.DeepClone()).ToArray());

        /// <summary>The app sends a parent's hash where the route names its id.</summary>
        public int IdDe(string lista, int hash) =>
            (int?)Semilla[lista].AsArray().FirstOrDefault(x => (int)x["hash"] == hash)?["id"] ?? 0;

        public JsonObject Json(Usuario u) => new JsonObject
        {
            ["id"] = u.Id.ToString(), ["username"] = u.Username, ["name"] = u.Name, ["lastname"] = u.Lastname, ["email"] = u.Email
        };
    }

    public static class Servidor
    {
        public static void Main(string[] args)
        {
            var puerto = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Console.WriteLine($"Listening on http://127.0.0.1:{puerto}/");
            Crear(puerto, new Almacen()).Run();
        }

        public static WebApplication Crear(int puerto, Almacen datos)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{puerto}");
            var app = builder.Build();

            var tickets = app.MapGroup("/tickets");
            tickets.MapGet("Country/SelectCountries/{active:int}", (int active) =>
                datos.Lista("countries", x => (int)x["active"] == active));
            tickets.MapGet("Territory/SelectTerritories/{countryId:int}/{active:int}", (int countryId, int active) =>
                datos.Lista("territories", x => (int)x["countryId"] == datos.IdDe("countries", countryId) && (int)x["active"] == active));
            tickets.MapGet("City/SelectCities/{countryId:int}/{territoryId:int}/{active:int}", (int countryId, int territoryId, int active) =>
                datos.Lista("cities", x => (int)x["countryId"] == datos.IdDe("countries", countryId)
                    && (int)x["territoryId"] == datos.IdDe("territories", territoryId) && (int)x["active"] == active));
            tickets.MapGet("Center/SelectCenters/{countryId:int}/{territoryId:int}/{cityId:int}", (int countryId, int territoryId, int cityId) =>
                datos.Lista("centers", x => (int)x["countryId"] == datos.IdDe("countries", countryId)
                    && (int)x["territoryId"] == datos.IdDe("territories", territoryId) && (int)x["cityId"] == datos.IdDe("cities", cityId)));
            tickets.MapGet("UserCategory/SelectUserCategories", () => datos.Lista("userCategories", x => true));
            tickets.MapGet("UserDomain/ValidateUserDomainEmail/{email}", (string email) =>
            {
                var arroba = email.LastIndexOf('@');
                var valido = arroba > 0 && datos.Semilla["domains"].AsArray().Any(d => string.Equals((string)d, email.Substring(arroba + 1), StringComparison.OrdinalIgnoreCase));
                return Results.Text(valido ? "true" : "false");
            });
            tickets.MapPost("UserActivation/InsertUserActivation", (Activacion activacion) =>
            {
                lock (datos)
                    datos.Codigos[activacion.Email] = activacion.Code;
            });
            tickets.MapGet("UserActivation/ValidateUserActivationCode/{email}/{code:int}", (string email, int code) =>
            {
                lock (datos)
                    return Results.Text(datos.Codigos.TryGetValue(email, out var guardado) && guardado == code ? "true" : "false");
            });
            tickets.MapGet("Incident/SelectIncidents/{userId:int}", (int userId) =>
            {
                lock (datos)
                    return datos.Tickets.Where(t => t.Cliente == userId).Select(t => new
                    {
                        t.Id,
                        Title = t.Titulo,
                        Category = (string)datos.Semilla["userCategories"].AsArray().First(c => (int)c["hash"] == t.Categoria)["category"],
                        Status = t.Estado,
                        DateStr = t.Creado.ToString("dd/MM")
                    }).ToList();
            });
            tickets.MapPost("Error/InsertError", (Error error) =>
            {
                lock (datos)
                    datos.Errores.Add(error);
                Console.WriteLine($"ERROR {error.MethodName}: {error.Message} ({error.LoggedUser})");
            });

            var utilities = app.MapGroup("/utilities");
            utilities.MapGet("Email/SelectEmailTemplate/{key}", (string key) =>
                datos.Lista("templates", x => (string)x["key"] == key).FirstOrDefault() is JsonNode plantilla ? Results.Json(plantilla) : Results.NotFound());
            utilities.MapPost("Email/InsertEmail", (Correo correo) =>
            {
                lock (datos)
                    datos.Enviados.Add(correo);
                Console.WriteLine($"MAIL to {correo.AddressesTO}: {correo.Subject} | {correo.Body}");
            });

            var helpdesk = app.MapGroup("/helpdesk");
            helpdesk.MapGet("user.by", (string email) =>
            {
                lock (datos)
                    return datos.Usuarios.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) is Usuario u ? datos.Json(u) : new JsonObject();
            });
            helpdesk.MapPost("user", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (datos)
                {
                    var usuario = new Usuario(datos.Usuarios.Count + 1, form["username"], form["name"], form["lastname"], form["email"]);
                    datos.Usuarios.Add(usuario);
                    return datos.Json(usuario);
                }
            });
            helpdesk.MapPost("incident", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                int.TryParse(form["customer_id"], out var cliente);
                int.TryParse(form["category_id"], out var categoria);
                lock (datos)
                {
                    if (!datos.Usuarios.Any(u => u.Id == cliente))
                        return Results.BadRequest("unknown customer_id");
                    if (datos.IdDe("userCategories", categoria) == 0)
                        return Results.BadRequest("unknown category_id");
                    if (string.IsNullOrWhiteSpace(form["title"]))
                        return Results.BadRequest("empty title");
                    var ticket = new Ticket
                    {
                        Id = datos.Tickets.Count + 1, Titulo = form["title"], Descripcion = form["description"], Categoria = categoria, Cliente = cliente, Creado = DateTime.Now,
                        Adjuntos = form.Files.Select(f => new Adjunto(f.FileName, new BinaryReader(f.OpenReadStream()).ReadBytes((int)f.Length))).ToList()
                    };
                    datos.Tickets.Add(ticket);
                    Console.WriteLine($"TICKET #{ticket.Id} \"{ticket.Titulo}\" category {categoria} customer {cliente}, {ticket.Adjuntos.Count} attachment(s)");
                    return Results.Json(new JsonObject { ["request_id"] = ticket.Id.ToString() });
                }
            });
            helpdesk.MapPost("incident.custom_field", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (datos)
                {
                    if (!(datos.Tickets.FirstOrDefault(t => t.Id.ToString() == form["request_id"]) is Ticket ticket))
                        return Results.BadRequest("unknown request_id");
                    ticket.Campos[form["custom_field_uid"]] = form["values[0]"];
                    Console.WriteLine($"FIELD #{ticket.Id} {form["custom_field_uid"]} = {form["values[0]"]}");
                    return Results.Json(new JsonObject { ["status"] = "OK" });
                }
            });
            return app;
        }
    }
}
