using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.Repository;

namespace RelojChecador.Tests
{
    /// <summary>
    /// Test data made through the project's own repositories, one new client per test so that
    /// tests sharing the database do not see each other's rows.
    /// </summary>
    public static class Datos
    {
        public static string Cadena => ConfigurationManager.ConnectionStrings["AppContext"].ConnectionString;

        /// <summary>The test server's connection string for another database.</summary>
        public static string CadenaDe(string baseDeDatos)
        {
            return new SqlConnectionStringBuilder(Cadena) { InitialCatalog = baseDeDatos }.ToString();
        }

        /// <summary>
        /// The movement types that punches reference (in a kiosk they come down from the cloud).
        /// </summary>
        public static void TiposDeMovimiento()
        {
            using (var db = new DataAccess.AppContext())
            {
                if (!db.EmpleadoMovimientoTipos.Any())
                {
                    db.EmpleadoMovimientoTipos.Add(new EmpleadoMovimientoTipo { Nombre = "Entrada" });
                    db.EmpleadoMovimientoTipos.Add(new EmpleadoMovimientoTipo { Nombre = "Salida" });
                    db.SaveChanges();
                }
            }
        }

        public static Guid NuevoCliente(string empresa = "Empresa")
        {
            return new ClienteRepository().SaveAsync(new Cliente { Nombre = "Ana", Empresa = empresa, Email = "ana@example.com", EsActivo = true }).Result;
        }

        public static Empleado NuevoEmpleado(Guid clienteId, string nombre = "Juan", string usuario = null, string contrasenia = null)
        {
            var empleado = new Empleado { Nombre = nombre, ApellidoPaterno = "Pérez", ApellidoMaterno = "Gómez", Usuario = usuario, Contrasenia = contrasenia, FechaUltimaAlta = DateTime.Today };
            var id = new EmpleadoRepository().SaveAsync(empleado, clienteId).Result;
            return new EmpleadoRepository().GetAsync(id, clienteId).Result;
        }

        public static Sucursal NuevaSucursal(Guid clienteId, string nombre = "Centro")
        {
            var id = new SucursalRepository().SaveAsync(new Sucursal { Nombre = nombre, Domicilio = "Calle 1" }, clienteId).Result;
            return new SucursalRepository().Get(id, clienteId);
        }
    }
}
