/*
 * Exercises each data-access repository against a live database, one fact per job: saving,
 * reading, listing, deleting, and lookups such as badge codes, contract expiry and rowversion
 * paging. Most facts start from a fresh client made by Datos, so checks like Single and Empty see
 * only that client's rows even though every run adds to the same database. Each write blocks on
 * its task with .Result or .Wait() before the next step reads it back. The Collection attribute
 * puts this class and SqlSyncTests in one xUnit collection, so their facts run one at a time.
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
    /// One test per data-access job, through the repositories against the SQL Server stand-in.
    /// </summary>
    [Collection("Base de datos")]
    public class DataAccessTests
    {
        [Fact]
        public void AppContext_PorDefecto_LlevaLaBaseAlModelo()
        {
            using (var db = new Contexto())
            {
                // A query runs first so the context has opened and initialized the database before
                // its model is compared.
                Assert.Equal(0, db.Sucursales.Count(s => s.ClienteId == Guid.Empty));
                // With true, CompatibleWithModel throws instead of returning false when the
                // database holds no model metadata.
                Assert.True(db.Database.CompatibleWithModel(true));
            }
        }

        [Fact]
        public void AppContext_ConCadena_CreaLaBaseQueFalta()
        {
            // Format "N" gives 32 hex digits without hyphens, so each run names a catalog that
            // cannot exist yet; CadenaDe keeps the server settings and swaps only the catalog.
            var cadena = Datos.CadenaDe("RelojChecadorNueva" + Guid.NewGuid().ToString("N"));

            // On a catalog that does not exist yet, Get with an explicit connection string is
            // expected to return null rather than throw.
            Assert.Null(new _CurrentAccountInfoRepository().Get(cadena));
            using (var db = new Contexto(cadena))
            {
                Assert.True(db.Database.Exists());
                Assert.True(db.Database.CompatibleWithModel(true));
            }
        }

        [Fact]
        public void CurrentAccountInfo_GuardaLeeYBorraLaCuenta()
        {
            var repo = new _CurrentAccountInfoRepository();
            var clienteId = Guid.NewGuid();

            var id = repo.SaveAsync(new _CurrentAccountInfo { Email = "cuenta@example.com", ClienteId = clienteId, RegistrationDate = DateTime.Now }).Result;

            Assert.True(id > 0);
            // Get and GetAsync take no key, so they are expected to return the account just saved;
            // the Null check after DeleteAsync likewise expects no other account row to be left.
            Assert.Equal(clienteId, repo.Get().ClienteId);
            Assert.Equal("cuenta@example.com", repo.GetAsync().Result.Email);
            Assert.Equal(clienteId, repo.Get(Datos.Cadena).ClienteId);
            // DeleteAsync takes the int id returned by SaveAsync and is expected to report 1.
            Assert.Equal(1, repo.DeleteAsync(id).Result);
            Assert.Null(repo.Get());
        }

        [Fact]
        public void Cliente_GuardaConLlaveGeneradaYActualiza()
        {
            var repo = new ClienteRepository();
            var propuesto = Guid.NewGuid();

            var id = repo.SaveAsync(new Cliente { ClienteId = propuesto, Nombre = "Ana", Empresa = "Uno" }).Result;
            var cliente = repo.GetAsync(id).Result;
            cliente.Empresa = "Dos";

            // Only non-emptiness is checked, not equality with the proposed Guid.
            Assert.NotEqual(Guid.Empty, id);
            // Saving an entity that already has its key returns that key and updates the row
            // rather than inserting another.
            Assert.Equal(id, repo.SaveAsync(cliente).Result);
            Assert.Equal("Dos", repo.GetAsync(id).Result.Empresa);
            // The test never set FechaContratacion, so a non-null value here comes from the save.
            Assert.NotNull(cliente.FechaContratacion);
        }

        [Fact]
        public void Configuracion_GuardaYActualizaPorCliente()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new ConfiguracionRepository();

            // SaveAsync and the first GetAsync take the client Guid; the final GetAsync uses the
            // returned configuration id.
            var id = repo.SaveAsync(new Configuracion { MinutosParaRetardo = 10 }, clienteId).Result;
            var guardada = repo.GetAsync(clienteId).Result;
            guardada.MinutosParaRetardo = 15;
            repo.SaveAsync(guardada, clienteId).Wait();

            // The second save must update the first row, so the ConfiguracionId stays the same and
            // the read by that id shows 15 rather than 10.
            Assert.Equal(id, guardada.ConfiguracionId);
            Assert.Equal(15, repo.GetAsync(id).Result.MinutosParaRetardo);
        }

        [Fact]
        public void Contrato_GuardaListaYBorraConMarca()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new ContratoRepository();

            var id = repo.SaveAsync(new Contrato { Nombre = "Seis meses", Duracion = 180 }, clienteId).Result;

            Assert.Equal("Seis meses", repo.GetAsync(id, clienteId).Result.Nombre);
            // After DeleteAsync, GetAsync returns null and GetAllAsync returns nothing. Sucursal
            // behaves differently: its GetAsync still returns the row, with IsDeleted set.
            Assert.Equal(id, repo.DeleteAsync(id, clienteId).Result);
            Assert.Null(repo.GetAsync(id, clienteId).Result);
            Assert.Empty(repo.GetAllAsync(clienteId).Result);
        }

        [Fact]
        public void Empleado_AltaConGafetYConsultas()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new EmpleadoRepository();

            var empleado = Datos.NuevoEmpleado(clienteId, usuario: "jperez", contrasenia: "Secreta1");

            // NuevoEmpleado sets none of EsActivo, Clave or Codigo, so SaveAsync fills them in;
            // Codigo.Value would throw if no badge code had been assigned.
            Assert.True(empleado.EsActivo);
            Assert.NotNull(empleado.Clave);
            Assert.Equal(empleado.EmpleadoId, repo.Get_CodigoGafet(empleado.Codigo.Value, clienteId).EmpleadoId);
            Assert.Equal(empleado.EmpleadoId, repo.Get_ByUserPassword("jperez", "Secreta1", clienteId).EmpleadoId);
            Assert.Single(repo.GetAllAsync(clienteId).Result);

            // The bytes include 255, the top byte value, to check that binary data comes back
            // unchanged.
            var huellaId = repo.SaveAsync(new Empleado { Nombre = "Luis", HuellaDigital1 = new byte[] { 1, 2, 255 } }, clienteId).Result;
            Assert.Equal(new byte[] { 1, 2, 255 }, repo.GetAsync(huellaId, clienteId).Result.HuellaDigital1);
        }

        [Fact]
        public void Empleado_BajaGuardaElMotivoYLoDesactiva()
        {
            var clienteId = Datos.NuevoCliente();
            var empleado = Datos.NuevoEmpleado(clienteId);
            var tipoId = new EmpleadoBajaTipoRepository().SaveAsync(new EmpleadoBajaTipo { Nombre = "Renuncia" }, clienteId).Result;

            // This DeleteAsync records a leave rather than deleting the row: it takes the
            // leave-type id and a date, returns the employee id, and the employee can still be
            // read afterwards.
            var result = new EmpleadoRepository().DeleteAsync(empleado.EmpleadoId, tipoId, new DateTime(2026, 11, 30), clienteId).Result;
            var baja = new EmpleadoRepository().GetAsync(empleado.EmpleadoId, clienteId).Result;

            Assert.Equal(empleado.EmpleadoId, result);
            Assert.False(baja.EsActivo);
            // MotivoUltimaBaja holds the leave type's Nombre text, not its id.
            Assert.Equal("Renuncia", baja.MotivoUltimaBaja);
            Assert.Equal(new DateTime(2026, 11, 30), baja.FechaUltimaBaja);
            // GetAllAsync leaves out the now-inactive employee.
            Assert.Empty(new EmpleadoRepository().GetAllAsync(clienteId).Result);
        }

        [Fact]
        public void Empleado_ContratosPorVencer()
        {
            var clienteId = Datos.NuevoCliente();
            var contratoId = new ContratoRepository().SaveAsync(new Contrato { Nombre = "Mes", Duracion = 30 }, clienteId).Result;
            var empleado = Datos.NuevoEmpleado(clienteId);
            Datos.NuevoEmpleado(clienteId, "SinContrato");
            empleado.ContratoId = contratoId;
            // Reading Duracion as days counted from FechaUltimaAlta, a 30-day contract that
            // started 25 days ago runs out in 5 days: inside a 10-day window but outside a 1-day
            // one. The employee with no contract must not be listed.
            empleado.FechaUltimaAlta = DateTime.Today.AddDays(-25);
            new EmpleadoRepository().SaveAsync(empleado, clienteId).Wait();

            Assert.Single(new EmpleadoRepository().GetEmpleadoContratos(10, clienteId).Result);
            Assert.Empty(new EmpleadoRepository().GetEmpleadoContratos(1, clienteId).Result);
        }

        [Fact]
        public void Empleado_FilasDespuesDeUnRowVersion()
        {
            var clienteId = Datos.NuevoCliente();
            var primero = Datos.NuevoEmpleado(clienteId, "Primero");
            var segundo = Datos.NuevoEmpleado(clienteId, "Segundo");
            Datos.NuevoEmpleado(Datos.NuevoCliente(), "DeOtroCliente");

            // A SQL Server rowversion grows with every write. Only the second employee comes after
            // the first one's value: the first is itself excluded, and the third belongs to
            // another client.
            var filas = new EmpleadoRepository().GetAllByRowVersion(primero.RowVersion, clienteId).Result;

            Assert.Equal(new[] { segundo.EmpleadoId }, filas.Select(e => e.EmpleadoId).ToArray());
        }

        [Fact]
        public void EmpleadoAsistencia_RegistraGuardaConsultaYBorra()
        {
            var clienteId = Datos.NuevoCliente();
            var empleado = Datos.NuevoEmpleado(clienteId);
            var sucursal = Datos.NuevaSucursal(clienteId);
            var appId = Guid.NewGuid();
            var repo = new EmpleadoAsistenciaRepository();
            // Adds the movement types only when the table is empty, so the punches have type rows
            // to reference.
            Datos.TiposDeMovimiento();

            var entrada = repo.RegistrarEntradaSalida(empleado, sucursal.SucursalId, appId, DateTime.Now, (int)Tipo.Entrada, clienteId);
            var salida = repo.SaveAsync(new EmpleadoAsistencia { EmpleadoId = empleado.EmpleadoId, SucursalId = sucursal.SucursalId, AppId = appId, Hora = DateTime.Now.AddMinutes(1), EmpleadoMovimientoTipoId = (int)Tipo.Salida }, clienteId).Result;
            // Five nulls leave every filter unset. The list comes back newest first, so the exit
            // logged one minute later precedes the entry.
            var hoy = repo.GetAllAsync(null, null, null, null, null, clienteId).Result;

            Assert.True(entrada > 0);
            Assert.Equal(new[] { salida, entrada }, hoy.Select(a => a.EmpleadoAsistenciaId).ToArray());
            Assert.Equal("Juan", hoy[0].Empleado.Nombre);
            // DeleteAsync takes the punch entity itself and returns its id, leaving just the
            // entry.
            Assert.Equal(salida, repo.DeleteAsync(hoy[0], clienteId).Result);
            Assert.Single(repo.GetAllAsync(null, null, null, null, null, clienteId).Result);
        }

        [Fact]
        public void EmpleadoBajaTipo_GuardaListaYBorra()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new EmpleadoBajaTipoRepository();

            var id = repo.SaveAsync(new EmpleadoBajaTipo { Nombre = "Abandono" }, clienteId).Result;

            Assert.Equal("Abandono", repo.GetAsync(id, clienteId).Result.Nombre);
            // Contains and DoesNotContain look only at the new id, so any other rows in the list
            // do not affect the result.
            Assert.Contains(repo.GetAllAsync(clienteId).Result, t => t.EmpleadoBajaTipoId == id);
            Assert.Equal(id, repo.DeleteAsync(id, clienteId).Result);
            Assert.DoesNotContain(repo.GetAllAsync(clienteId).Result, t => t.EmpleadoBajaTipoId == id);
        }

        [Fact]
        public void Grupo_GuardaListaYBorraConMarca()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new GrupoRepository();

            var id = repo.SaveAsync(new Grupo { Nombre = "Turno A" }, clienteId).Result;

            Assert.Equal("Turno A", repo.GetAsync(id, clienteId).Result.Nombre);
            Assert.Equal(id, repo.DeleteAsync(id, clienteId).Result);
            Assert.Null(repo.GetAsync(id, clienteId).Result);
            Assert.Empty(repo.GetAllAsync(clienteId).Result);
        }

        [Fact]
        public void Horario_YSusDetalles()
        {
            var clienteId = Datos.NuevoCliente();
            var horarios = new HorarioRepository();

            // The schedule is saved with EsActivo false but read back as true.
            var id = horarios.SaveAsync(new Horario { Nombre = "Matutino", EsActivo = false }, clienteId).Result;
            var detalleId = new HorarioDetalleRepository().SaveAsync(new HorarioDetalle { HorarioId = id, NumeroDia = 1, HoraInicio = DateTime.Today.AddHours(8) }, clienteId).Result;

            Assert.True(horarios.GetAsync(id, clienteId).Result.EsActivo);
            Assert.Equal(new[] { detalleId }, new HorarioDetalleRepository().GetAllByHorarioIdAsync(id, clienteId).Result.Select(d => d.HorarioDetalleId).ToArray());
            Assert.Equal(id, horarios.DeleteAsync(id, clienteId).Result);
            Assert.Empty(horarios.GetAllAsync(clienteId).Result);
        }

        [Fact]
        public void Catalogos_HorarioTipoYTipoRepeticion()
        {
            using (var db = new Contexto())
            {
                db.HorarioTipos.Add(new HorarioTipo { Nombre = "Fijo" });
                db.SaveChanges();
            }
            var repeticionId = new TipoRepeticionRepository().SaveAsync(new TipoRepeticion { Nombre = "Semanal" }).Result;

            // These catalogs are not tied to a fresh client, and rows pile up across runs, so
            // Contains is used instead of a count.
            Assert.Contains(new HorarioTipoRepository().GetAllAsync().Result, t => t.Nombre == "Fijo");
            Assert.Contains(new TipoRepeticionRepository().GetAllAsync(Guid.Empty).Result, t => t.TipoRepeticionId == repeticionId);
        }

        [Fact]
        public void Puesto_BorrarLoQuitaDeSusEmpleados()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new PuestoRepository();
            var id = repo.SaveAsync(new Puesto { Nombre = "Cajero" }, clienteId).Result;
            var empleado = Datos.NuevoEmpleado(clienteId);
            empleado.PuestoId = id;
            new EmpleadoRepository().SaveAsync(empleado, clienteId).Wait();

            // Deleting a job title also clears PuestoId on the employees that held it, as the last
            // assertion checks.
            Assert.Equal(id, repo.DeleteAsync(id, clienteId).Result);
            Assert.Null(repo.GetAsync(id, clienteId).Result);
            Assert.Null(new EmpleadoRepository().GetAsync(empleado.EmpleadoId, clienteId).Result.PuestoId);
        }

        [Fact]
        public void Sucursal_GuardaListaYBorraConMarca()
        {
            var clienteId = Datos.NuevoCliente();
            var repo = new SucursalRepository();
            var sucursal = Datos.NuevaSucursal(clienteId);

            Assert.Single(repo.GetAll(clienteId));
            Assert.Equal(sucursal.SucursalId, repo.DeleteAsync(sucursal, clienteId).Result);
            Assert.Empty(repo.GetAllAsync(clienteId).Result);
            // A deleted branch is still returned by GetAsync with IsDeleted true, while
            // GetAllAsync leaves it out.
            Assert.True(repo.GetAsync(sucursal.SucursalId, clienteId).Result.IsDeleted);
        }
    }
}
