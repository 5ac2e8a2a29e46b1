/*
 * Checks the data-access repositories' rules against the shared test database. Each test makes new
 * clients through Datos, so rows other tests leave behind do not change the results. Many checks
 * assert a return of 0: a write aimed at another client's row, a shared row or a stale copy must
 * change nothing. The collection attribute puts this class with the other database tests, so xUnit
 * does not run them in parallel.
 */
using System;
using System.Linq;
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.Repository;
using Xunit;
using Contexto = RelojChecador.DataAccess.AppContext;

namespace RelojChecador.Tests
{
    /// <summary>
    /// The rules the data-access jobs rest on: client scoping, soft deletes, the baja history,
    /// the badge code, the login match, the concurrency check and the date filters.
    /// </summary>
    [Collection("Base de datos")]
    public class DataAccessReglasTests
    {
        [Fact]
        public void Consultas_NoVenFilasDeOtroCliente()
        {
            var clienteId = Datos.NuevoCliente();
            var otroId = Datos.NuevoCliente();
            var empleado = Datos.NuevoEmpleado(clienteId, usuario: "ana", contrasenia: "clave");
            var sucursal = Datos.NuevaSucursal(clienteId);

            // The same keys asked under otroId find nothing, and a punch registered for otroId
            // returns 0.
            Assert.Null(new EmpleadoRepository().Get_CodigoGafet(empleado.Codigo.Value, otroId));
            Assert.Null(new EmpleadoRepository().Get_ByUserPassword("ana", "clave", otroId));
            Assert.Null(new SucursalRepository().Get(sucursal.SucursalId, otroId));
            Assert.Empty(new EmpleadoRepository().GetAllAsync(otroId).Result);
            Assert.Equal(0, new EmpleadoAsistenciaRepository().RegistrarEntradaSalida(empleado, sucursal.SucursalId, Guid.NewGuid(), DateTime.Now, 1, otroId));
        }

        [Fact]
        public void EmpleadoBajaTipo_SoloBorraLaFilaPropia()
        {
            var clienteId = Datos.NuevoCliente();
            var otroId = Datos.NuevoCliente();
            int compartidaId;
            using (var db = new Contexto())
            {
                // This row is added straight through the context, not through the repository.
                var compartida = db.EmpleadoBajaTipos.Add(new EmpleadoBajaTipo { Nombre = "Defunción" });
                db.SaveChanges();
                compartidaId = compartida.EmpleadoBajaTipoId;
            }
            var ajenaId = new EmpleadoBajaTipoRepository().SaveAsync(new EmpleadoBajaTipo { Nombre = "Ajena" }, otroId).Result;

            // The shared row is listed for clienteId, as the next lines show, yet deleting it
            // under clienteId returns 0. Seeing a row does not allow deleting it, and a row of
            // another client cannot be deleted either.
            Assert.Equal(0, new EmpleadoBajaTipoRepository().DeleteAsync(compartidaId, clienteId).Result);
            Assert.Equal(0, new EmpleadoBajaTipoRepository().DeleteAsync(ajenaId, clienteId).Result);
            Assert.Contains(new EmpleadoBajaTipoRepository().GetAllAsync(clienteId).Result, t => t.EmpleadoBajaTipoId == compartidaId);
            Assert.Contains(new EmpleadoBajaTipoRepository().GetAllAsync(otroId).Result, t => t.EmpleadoBajaTipoId == ajenaId);
            // Saving with the id of another client's row also returns 0, so an update cannot cross
            // clients.
            Assert.Equal(0, new EmpleadoBajaTipoRepository().SaveAsync(new EmpleadoBajaTipo { EmpleadoBajaTipoId = ajenaId, Nombre = "Cambio" }, clienteId).Result);
        }

        [Fact]
        public void Baja_RecorreElHistorialDeFechasYMotivos()
        {
            var clienteId = Datos.NuevoCliente();
            var empleado = Datos.NuevoEmpleado(clienteId);
            var repo = new EmpleadoRepository();
            var bajas = new EmpleadoBajaTipoRepository();
            var renuncia = bajas.SaveAsync(new EmpleadoBajaTipo { Nombre = "Renuncia" }, clienteId).Result;
            var despido = bajas.SaveAsync(new EmpleadoBajaTipo { Nombre = "Despido" }, clienteId).Result;
            var abandono = bajas.SaveAsync(new EmpleadoBajaTipo { Nombre = "Abandono" }, clienteId).Result;

            // Three bajas with rising dates. Each one moves the previous latest into the numbered
            // fields: after the third, FechaUltimaBaja is 30 Sep, FechaUltimaBaja1 is 20 May and
            // FechaUltimaBaja2 is 10 Jan, and the motives follow the same order.
            repo.DeleteAsync(empleado.EmpleadoId, renuncia, new DateTime(2026, 1, 10), clienteId).Wait();
            repo.DeleteAsync(empleado.EmpleadoId, despido, new DateTime(2026, 5, 20), clienteId).Wait();
            repo.DeleteAsync(empleado.EmpleadoId, abandono, new DateTime(2026, 9, 30), clienteId).Wait();
            var e = repo.GetAsync(empleado.EmpleadoId, clienteId).Result;

            Assert.Equal(new DateTime(2026, 9, 30), e.FechaUltimaBaja);
            Assert.Equal(new DateTime(2026, 5, 20), e.FechaUltimaBaja1);
            Assert.Equal(new DateTime(2026, 1, 10), e.FechaUltimaBaja2);
            Assert.Equal(new[] { "Abandono", "Despido", "Renuncia" }, new[] { e.MotivoUltimaBaja, e.MotivoUltimaBaja1, e.MotivoUltimaBaja2 });
            // A baja asked by a client that does not own the employee returns 0.
            Assert.Equal(0, repo.DeleteAsync(empleado.EmpleadoId, renuncia, DateTime.Today, Datos.NuevoCliente()).Result);
        }

        [Fact]
        public void CodigoGafet_EsUnEan13ValidoQueEmpiezaCon205()
        {
            var clienteId = Datos.NuevoCliente();

            // The "0" format writes the number with no separators or decimals, so its length is
            // the number of digits.
            var codigo = new EmpleadoRepository().Get_NewCodigoGafetAsync(clienteId).Result.ToString("0");
            // EAN-13 weights: digits at even indexes count once and digits at odd indexes count
            // three times. A weighted sum of 87 gives a check digit of (10 − 7) % 10 = 3, and a
            // sum of 90 gives (10 − 0) % 10 = 0.
            var suma = codigo.Take(12).Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum();

            Assert.Equal(13, codigo.Length);
            Assert.StartsWith("205", codigo);
            Assert.Equal((10 - suma % 10) % 10, codigo[12] - '0');
        }

        [Fact]
        public void UsuarioYContrasenia_DebenCoincidirAmbos()
        {
            var clienteId = Datos.NuevoCliente();
            var empleado = Datos.NuevoEmpleado(clienteId, usuario: "lgarcia", contrasenia: "Reloj2026");
            var repo = new EmpleadoRepository();

            Assert.Equal(empleado.EmpleadoId, repo.Get_ByUserPassword("lgarcia", "Reloj2026", clienteId).EmpleadoId);
            Assert.Null(repo.Get_ByUserPassword("lgarcia", "otra", clienteId));
            // This password differs only in case and is rejected, so the password comparison is
            // case-sensitive.
            Assert.Null(repo.Get_ByUserPassword("lgarcia", "reloj2026", clienteId));
            Assert.Null(repo.Get_ByUserPassword("otro", "Reloj2026", clienteId));
        }

        [Fact]
        public void RowVersion_UnaCopiaViejaNoSobrescribe()
        {
            var clienteId = Datos.NuevoCliente();
            var sucursal = Datos.NuevaSucursal(clienteId);
            var repo = new SucursalRepository();
            sucursal.Nombre = "Norte";
            // The save changes the stored row, and with it the row version the database keeps.
            repo.SaveAsync(sucursal, clienteId).Wait();

            // sucursal still carries the RowVersion read before the save.
            Assert.Equal(0, repo.DeleteAsync(sucursal, clienteId).Result);
            // The stale delete removed nothing, and the row keeps the name from the save.
            Assert.Single(repo.GetAll(clienteId));
            Assert.Equal("Norte", repo.Get(sucursal.SucursalId, clienteId).Nombre);
        }

        [Fact]
        public void Asistencias_FiltrosDeFechaYLimite()
        {
            var clienteId = Datos.NuevoCliente();
            var empleado = Datos.NuevoEmpleado(clienteId);
            var sucursal = Datos.NuevaSucursal(clienteId);
            var repo = new EmpleadoAsistenciaRepository();
            Datos.TiposDeMovimiento();
            foreach (var dia in new[] { 1, 2, 3 })
            {
                repo.Save(new EmpleadoAsistencia { EmpleadoId = empleado.EmpleadoId, SucursalId = sucursal.SucursalId, AppId = Guid.NewGuid(), Hora = new DateTime(2026, 3, dia, 9, 0, 0), EmpleadoMovimientoTipoId = 1 }, clienteId);
            }

            // Returns the days of the punches in the order the repository gives them, newest
            // first, as the expected arrays show.
            int[] Dias(DateTime? inicio, DateTime? fin, int limite = 500) =>
                repo.GetAllAsync(null, null, null, inicio, fin, clienteId, limite).Result.Select(a => a.Hora.Day).ToArray();

            // A start of 2 Mar at 18:00 still includes the punch at 09:00 that day, so the start
            // is compared by date, not by time.
            Assert.Equal(new[] { 3, 2 }, Dias(new DateTime(2026, 3, 2, 18, 0, 0), null));
            // An end of 2 Mar at 06:00 still includes the punch at 09:00 that day, so the end
            // covers the whole day.
            Assert.Equal(new[] { 2, 1 }, Dias(null, new DateTime(2026, 3, 2, 6, 0, 0)));
            Assert.Equal(new[] { 2 }, Dias(new DateTime(2026, 3, 2), new DateTime(2026, 3, 2)));
            // With a limit of 1, only the newest punch in the range is kept.
            Assert.Equal(new[] { 3 }, Dias(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3), 1));
            // With neither date given, nothing is returned.
            Assert.Empty(Dias(null, null));
            // Filtering by employee and branch on a one-day range gives that day's single punch.
            Assert.Single(repo.GetAllAsync(empleado.EmpleadoId, null, sucursal.SucursalId, new DateTime(2026, 3, 2), new DateTime(2026, 3, 2), clienteId).Result);
        }
    }
}
