using System;
using System.Linq;
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.Repository;

namespace RelojChecador.DataAccess.Ejemplo
{
    /// <summary>
    /// Fills the database that App.config's "AppContext" names (the cloud one, whose content the
    /// web back end makes in production) with a client, a branch and two employees through the
    /// project's repositories, plus the movement types that punches refer to, and prints the
    /// client id to link in the tray program.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var clienteId = new ClienteRepository().SaveAsync(new Cliente { Nombre = "Ana", Apellidos = "López", Empresa = "Comercial del Centro", Email = "ana@example.com", EsActivo = true }).Result;
            using (var db = new AppContext())
            {
                if (!db.EmpleadoMovimientoTipos.Any())
                {
                    db.EmpleadoMovimientoTipos.Add(new EmpleadoMovimientoTipo { Nombre = "Entrada" });
                    db.EmpleadoMovimientoTipos.Add(new EmpleadoMovimientoTipo { Nombre = "Salida" });
                    db.SaveChanges();
                }
            }
            new SucursalRepository().SaveAsync(new Sucursal { Nombre = "Matriz", Domicilio = "Av. Juárez 100" }, clienteId).Wait();
            new EmpleadoRepository().SaveAsync(new Empleado { Nombre = "Juan", ApellidoPaterno = "Pérez", ApellidoMaterno = "Gómez", FechaUltimaAlta = DateTime.Today }, clienteId).Wait();
            new EmpleadoRepository().SaveAsync(new Empleado { Nombre = "Luisa", ApellidoPaterno = "García", ApellidoMaterno = "Ruiz", Usuario = "lgarcia", Contrasenia = "Reloj2026", FechaUltimaAlta = DateTime.Today }, clienteId).Wait();
            Console.WriteLine(clienteId);
        }
    }
}
