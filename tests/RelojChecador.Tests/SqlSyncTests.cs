/*
 * Drives the project's SqlSync class, built on Microsoft Sync Framework, between two fresh SQL
 * Server databases. Escenario fills a cloud database with two clients' branches and employees and
 * creates an empty local one. Provisionar then creates the templates, the client's cloud scopes
 * and the local scopes, which must be done before Synchronize succeeds. Sincronizar runs the
 * common download, the client's download, its frequent download and the upload, in that order. The
 * facts count rows and scope tables with plain SQL to check filtering, upload, conflicts, scope
 * updates and deprovisioning.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data.SqlServer;
using RelojChecador.DataAccess.Entities;
using RelojChecador.SyncFramework;
using Xunit;
using Contexto = RelojChecador.DataAccess.AppContext;

namespace RelojChecador.Tests
{
    /// <summary>
    /// A cloud database with two clients' rows and a local database, both made through the
    /// project's AppContext on the SQL Server stand-in.
    /// </summary>
    public class Escenario
    {
        /// <summary>
        /// Each Escenario gets its own uniquely named cloud and local catalogs, so facts never
        /// share sync metadata.
        /// </summary>
        public readonly string Nube = Datos.CadenaDe("Nube" + Guid.NewGuid().ToString("N"));
        public readonly string Local = Datos.CadenaDe("Local" + Guid.NewGuid().ToString("N"));
        public Guid ClienteId;
        public Guid OtroClienteId;
        public SqlSync Sync;

        public Escenario()
        {
            using (var nube = new Contexto(Nube))
            {
                nube.Paises.Add(new Pais { Nombre = "México" });
                nube.EmpleadoMovimientoTipos.Add(new EmpleadoMovimientoTipo { Nombre = "Entrada" });
                nube.EmpleadoMovimientoTipos.Add(new EmpleadoMovimientoTipo { Nombre = "Salida" });
                // One branch and one employee go to each client, so the facts can check that only
                // this client's rows travel.
                var cliente = nube.Clientes.Add(new Cliente { ClienteId = Guid.NewGuid(), Nombre = "Uno", Empresa = "Uno" });
                var otro = nube.Clientes.Add(new Cliente { ClienteId = Guid.NewGuid(), Nombre = "Dos", Empresa = "Dos" });
                nube.SaveChanges();
                ClienteId = cliente.ClienteId;
                OtroClienteId = otro.ClienteId;
                nube.Sucursales.Add(new Sucursal { Nombre = "Centro", ClienteId = ClienteId });
                nube.Sucursales.Add(new Sucursal { Nombre = "Ajena", ClienteId = OtroClienteId });
                nube.Empleados.Add(new Empleado { Nombre = "Juan", Codigo = 2051, ClienteId = ClienteId, EsActivo = true });
                nube.Empleados.Add(new Empleado { Nombre = "Pedro", Codigo = 2052, ClienteId = OtroClienteId, EsActivo = true });
                nube.SaveChanges();
            }
            using (var local = new Contexto(Local))
            {
                // Initialize(true) forces the initializer to run now, so the local catalog has the
                // schema but no data before the first sync.
                local.Database.Initialize(true);
            }
            Sync = new SqlSync(Nube, Local);
        }

        public void Provisionar()
        {
            Assert.Equal(1, Sync.CreateScopeTemplates());
            Assert.True(Sync.CreateScopesForClientId(ClienteId));
            Assert.Equal(1, Sync.CreateLocalScopes(ClienteId));
        }

        /// <summary>The four scopes in the tray program's order.</summary>
        public string[] Sincronizar()
        {
            // The common scope is called with a null client id; the other three are named with
            // ClienteId in front, as the message ending in ClienteId plus "_DownloadScope" shows.
            return new[]
            {
                Sync.Synchronize(Sync.BaseDownloadScopeVersion_1_0, null, SyncDirectionOrder.Download),
                Sync.Synchronize(Sync.DownloadScopeVersion_1_0, ClienteId, SyncDirectionOrder.Download),
                Sync.Synchronize(Sync.DownloadFrequentlyScopeVersion_1_0, ClienteId, SyncDirectionOrder.Download),
                Sync.Synchronize(Sync.UploadScopeVersion_1_0, ClienteId, SyncDirectionOrder.Upload)
            };
        }

        public static int Contar(string cadena, string sql)
        {
            using (var cnn = new SqlConnection(cadena))
            using (var cmd = new SqlCommand(sql, cnn))
            {
                cnn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }

    [Collection("Base de datos")]
    public class SqlSyncTests
    {
        [Fact]
        public void Provisionar_PlantillasAmbitosDelClienteYLocales()
        {
            var e = new Escenario();

            e.Provisionar();

            Assert.Equal(3, Escenario.Contar(e.Nube, "SELECT COUNT(*) FROM scope_templates"));
            Assert.Equal(4, Escenario.Contar(e.Nube, "SELECT COUNT(*) FROM scope_info"));
            Assert.Equal(4, Escenario.Contar(e.Local, "SELECT COUNT(*) FROM scope_info"));
            // Again: existing templates and scopes are kept, DownloadFrequentlyScope is rewritten.
            Assert.Equal(1, e.Sync.CreateScopeTemplates());
            Assert.True(e.Sync.CreateScopesForClientId(e.ClienteId));
            Assert.Equal(3, Escenario.Contar(e.Nube, "SELECT COUNT(*) FROM scope_templates"));
        }

        [Fact]
        public void Sincronizar_TraeLoDelClienteYSubeSusChecadas()
        {
            var e = new Escenario();
            e.Provisionar();
            var completadas = 0;
            // SyncCompleted is counted here: it fires once per successful Synchronize call.
            e.Sync.SyncCompleted += (s, a) => completadas++;
            // One second of slack, in case the time in the message is printed without fractions
            // and so reads earlier than the exact start.
            var antes = DateTime.Now.AddSeconds(-1);

            var primera = e.Sincronizar();
            using (var local = new Contexto(e.Local))
            {
                // Only client Uno's branch, employee and client row arrive; Ajena and Pedro belong
                // to the other client and are filtered out.
                Assert.Equal(new[] { "Centro" }, local.Sucursales.Select(x => x.Nombre).ToArray());
                Assert.Equal(new[] { "Juan" }, local.Empleados.Select(x => x.Nombre).ToArray());
                Assert.Equal(new[] { e.ClienteId }, local.Clientes.Select(x => x.ClienteId).ToArray());
                var empleado = local.Empleados.Single();
                // A punch recorded locally with a new AppId, for the upload scope to carry up on
                // the next pass.
                local.EmpleadoAsistencias.Add(new EmpleadoAsistencia { AppId = Guid.NewGuid(), ClienteId = e.ClienteId, EmpleadoId = empleado.EmpleadoId, SucursalId = local.Sucursales.Single().SucursalId, EmpleadoMovimientoTipoId = 1, Hora = DateTime.Now });
                local.SaveChanges();
            }
            var segunda = e.Sincronizar();
            var tercera = e.Sincronizar();

            const string cabeza = "Sincronizados 3 registros el ", cola = " CommonDownloadScope";
            Assert.StartsWith(cabeza, primera[0]);
            Assert.EndsWith(cola, primera[0]);
            // ShowStatistics: the applied count, then the session's start time.
            Assert.InRange(DateTime.Parse(primera[0].Substring(cabeza.Length, primera[0].Length - cabeza.Length - cola.Length)), antes, DateTime.Now);
            // The first pass downloads 3, 1 and 2 rows and uploads 0; the second uploads the one
            // local punch; the third finds nothing to move in any scope.
            Assert.StartsWith("Sincronizados 1 registros", primera[1]);
            Assert.EndsWith(e.ClienteId + "_DownloadScope", primera[1]);
            Assert.StartsWith("Sincronizados 2 registros", primera[2]);
            Assert.StartsWith("Sincronizados 0 registros", primera[3]);
            Assert.StartsWith("Sincronizados 1 registros", segunda[3]);
            Assert.All(tercera, m => Assert.StartsWith("Sincronizados 0 registros", m));
            // Three passes of four scopes each: 3 × 4 = 12 completed events.
            Assert.Equal(12, completadas);
            // The punch exists in the cloud exactly once for this client, so the third pass did
            // not upload it again.
            Assert.Equal(1, Escenario.Contar(e.Nube, "SELECT COUNT(*) FROM EmpleadoAsistencia WHERE ClienteId = '" + e.ClienteId + "'"));
        }

        [Fact]
        public void Sincronizar_ConflictoSeResuelveForzandoLoQueLlega()
        {
            var e = new Escenario();
            e.Provisionar();
            e.Sincronizar();
            using (var local = new Contexto(e.Local))
            {
                // Both sides change the same branch before the next download, which produces a
                // conflict.
                local.Sucursales.Single().Nombre = "Local";
                local.SaveChanges();
            }
            using (var nube = new Contexto(e.Nube))
            {
                nube.Sucursales.Single(s => s.ClienteId == e.ClienteId).Nombre = "Nube";
                nube.SaveChanges();
            }

            var mensaje = e.Sync.Synchronize(e.Sync.DownloadFrequentlyScopeVersion_1_0, e.ClienteId, SyncDirectionOrder.Download);

            Assert.StartsWith("Sincronizados 1 registros", mensaje);
            using (var local = new Contexto(e.Local))
            {
                // The cloud value wins locally: the incoming change is forced over the local edit.
                Assert.Equal("Nube", local.Sucursales.Single().Nombre);
            }
        }

        [Fact]
        public void Sincronizar_SinAmbitoDevuelveElErrorSinCompletar()
        {
            var e = new Escenario();
            var completadas = 0;
            e.Sync.SyncCompleted += (s, a) => completadas++;

            // Without Provisionar, Synchronize returns the error text instead of throwing, and
            // SyncCompleted never fires.
            var mensaje = e.Sync.Synchronize(e.Sync.DownloadScopeVersion_1_0, e.ClienteId, SyncDirectionOrder.Download);

            Assert.Contains("not provisioned", mensaje);
            Assert.Equal(0, completadas);
        }

        [Fact]
        public void UpdateScope_ReescribeLaPlantillaYElAmbitoLocal()
        {
            var e = new Escenario();
            e.Provisionar();
            // Local scope names are ClienteId, an underscore and the scope constant; the
            // description read from the local database becomes the provisioning object that
            // UpdateScope takes by ref.
            var descripcion = SqlSyncDescriptionBuilder.GetDescriptionForScope(e.ClienteId + "_" + e.Sync.DownloadFrequentlyScopeVersion_1_0, null, new SqlConnection(e.Local));
            var provision = new SqlSyncScopeProvisioning(new SqlConnection(e.Local), descripcion);

            Assert.True(e.Sync.UpdateScope(ref provision, e.ClienteId + "_" + e.Sync.DownloadFrequentlyScopeVersion_1_0, e.Local));
            // A second call checks that rewriting an already updated scope still succeeds and
            // leaves 4 scopes, not more.
            Assert.True(e.Sync.UpdateScope(ref provision, e.ClienteId + "_" + e.Sync.DownloadFrequentlyScopeVersion_1_0, e.Local));
            Assert.Equal(4, Escenario.Contar(e.Local, "SELECT COUNT(*) FROM scope_info"));
            // The per-table procedures that UpdateScope drops are there again.
            Assert.Equal(1, Escenario.Contar(e.Local, "SELECT COUNT(OBJECT_ID(N'[Sucursal_selectchanges]'))"));
            // An unknown scope, plus a bad Password and a short timeout appended to the string
            // (the last value of a repeated key is the one used), must make UpdateScope return
            // false rather than throw.
            Assert.False(e.Sync.UpdateScope(ref provision, "NoExiste", e.Local + ";Connect Timeout=2;Password=mala"));
        }

        [Fact]
        public void DeprovisionStore_NoDejaAmbitosNiPlantillas()
        {
            var e = new Escenario();
            e.Provisionar();

            e.Sync.DeprovisionStore(e.Nube);
            e.Sync.DeprovisionStore(e.Local);

            // No table whose name starts with scope is left on either side, and the download
            // template is gone from the cloud.
            Assert.Equal(0, Escenario.Contar(e.Nube, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'scope%'"));
            Assert.Equal(0, Escenario.Contar(e.Local, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'scope%'"));
            Assert.True(new SqlSyncScopeProvisioning(new SqlConnection(e.Nube), new Microsoft.Synchronization.Data.DbSyncScopeDescription("x")).TemplateExists(e.Sync.DownloadScopeVersion_1_0) == false);
            // The cloud's two branches remain: deprovisioning removes sync metadata, not user
            // rows.
            Assert.Equal(2, Escenario.Contar(e.Nube, "SELECT COUNT(*) FROM Sucursal"));
        }
    }
}
