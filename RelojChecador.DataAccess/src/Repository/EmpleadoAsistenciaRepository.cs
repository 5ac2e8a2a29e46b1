/*
 * Reads, records, updates and deletes employee attendance rows through Entity Framework. Each
 * method opens and disposes its own AppContext, so no tracked state is shared between calls. Every
 * query and key lookup is scoped to a clienteId, and the row key combines the attendance id, the
 * AppId and that client id. RegistrarEntradaSalida checks the branch through the injected branch
 * repository, builds a new entry and hands it to Save, which inserts or updates. The write methods
 * catch every exception, write its message to Trace and return 0, so callers must treat 0 as
 * failure.
 */
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.IRepository;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace RelojChecador.DataAccess.Repository
{
    /// <summary>
    /// Descripción: Repositorio que contiene todos los métodos de los datos relacionados
    /// a los asistencias de los empleados
    /// </summary>
    public class EmpleadoAsistenciaRepository : IEmpleadoAsistenciaRepository
    {
        private readonly IEmpleadoRepository _empleadoRepository;
        /// <summary>
        /// RegistrarEntradaSalida uses this to confirm that the branch exists for the client before
        /// an entry is written.
        /// </summary>
        private readonly ISucursalRepository _sucursalRepository;

        /// <summary>
        /// Lets callers supply the repositories; the parameterless constructor below wires in the
        /// default implementations.
        /// </summary>
        public EmpleadoAsistenciaRepository(IEmpleadoRepository empleadoRepository, ISucursalRepository sucursalRepository)
        {
            _empleadoRepository = empleadoRepository;
            _sucursalRepository = sucursalRepository;
        }
        public EmpleadoAsistenciaRepository() : this(new EmpleadoRepository(), new SucursalRepository())
        {

        }
        /// <summary>
        /// Descripción: Consulta todos las asistencias de los empleados
        /// </summary>
        /// <returns></returns>
        public async Task<List<EmpleadoAsistencia>> GetAllAsync(int? empleadoId, int? puestoId, int? sucursalId, DateTime? fechaInicio, DateTime? fechaFin, Guid clienteId, int noRegistros = 0, int order = 2)
        {
            List<EmpleadoAsistencia> asistenciasEmpleados = new List<EmpleadoAsistencia>();

            using (AppContext db = new AppContext())
            {
                // The dates default to today only when both are missing. When just one is given,
                // only that bound filters.
                if (!fechaInicio.HasValue && !fechaFin.HasValue)
                {
                    fechaInicio = DateTime.Now;
                    fechaFin = DateTime.Now;
                }

                // The related employee, branch and movement type are eager-loaded so the returned
                // entities can still be read after the context is disposed. The client filter is
                // always applied before the optional ones.
                var registros = db.EmpleadoAsistencias
                   .Include("Empleado")
                   .Include("Sucursal")
                   .Include("EmpleadoMovimientoTipo")
                   .Where(c => c.ClienteId == clienteId);

                // TruncateTime compares calendar dates only, so a start of 10:30 on a day still
                // includes a punch at 08:00 that same day, and the end bound includes the whole
                // end day.
                if (fechaInicio.HasValue)
                    registros = registros.Where(p => DbFunctions.TruncateTime(p.Hora) >= DbFunctions.TruncateTime(fechaInicio));

                if (fechaFin.HasValue)
                    registros = registros.Where(p => DbFunctions.TruncateTime(p.Hora) <= DbFunctions.TruncateTime(fechaFin));

                if (empleadoId.HasValue)
                    registros = registros.Where(p => p.EmpleadoId == empleadoId.Value);

                if (sucursalId.HasValue)
                    registros = registros.Where(p => p.SucursalId == sucursalId.Value);

                // Filters through the navigation property, matching on the employee's PuestoId
                // rather than a value stored on the attendance row.
                if (puestoId.HasValue)
                    registros = registros.Where(p => p.Empleado.PuestoId == puestoId.Value);


                // Newest punches come first. With noRegistros 5, only the five latest matching
                // rows are returned; 0 or a negative value returns all of them.
                var ordenados = registros.OrderByDescending(p => p.Hora);
                asistenciasEmpleados = (noRegistros > 0 ? ordenados.Take(noRegistros) : ordenados).ToList();


            }

            return asistenciasEmpleados;
        }

        /// <summary>
        /// Descripción: Guarda los datos de la entrada/salida del empleado
        /// </summary>
        /// <returns></returns>
        public int RegistrarEntradaSalida(Empleado empleado, int sucursalId, Guid sucursalDbId, DateTime hora, int movimientoTipoId, Guid clienteId)
        {
            int registros = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    // A missing employee, or a branch not found for this client, raises an
                    // exception. The catch below turns it into a traced error and a return of 0.
                    Sucursal sucursal = _sucursalRepository.Get(sucursalId, clienteId);
                    if (empleado == null || sucursal == null)
                    {
                        throw new NullReferenceException("El empleado no se encuentra registrado en el sistema");
                    }

                    // AppId is taken from sucursalDbId, so that value becomes part of the entry's
                    // key, and ClienteId completes the key.
                    EmpleadoAsistencia entry = new EmpleadoAsistencia()
                    {
                        EmpleadoId = empleado.EmpleadoId,
                        SucursalId = sucursalId,
                        EmpleadoMovimientoTipoId = movimientoTipoId,
                        Hora = hora,
                        AppId = sucursalDbId,
                        ClienteId = clienteId
                    };

                    // Save runs in its own context and returns the entry's id, or 0 if nothing was
                    // written or an error occurred.
                    registros = Save(entry, clienteId);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return registros;
        }

        /// <summary>
        /// Operación para Guardar o Actualizar datos de los asistencias de los empleados
        /// </summary>
        /// <param name="emAsistencia">Modelo de asistencia  a guardar</param>
        /// <returns></returns>
        public async Task<int> SaveAsync(EmpleadoAsistencia emAsistencia, Guid clienteId)
        {
            int result = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    // Find takes the key values in the order the entity's composite key is
                    // configured. A match is updated in place; otherwise the passed object is
                    // added as a new row.
                    EmpleadoAsistencia asistencia = await db.EmpleadoAsistencias.FindAsync(emAsistencia.EmpleadoAsistenciaId, emAsistencia.AppId, clienteId);
                    if (asistencia != null)
                    {
                        // Only branch, time, movement type and employee are copied; the key fields
                        // and the client are left as found.
                        asistencia.SucursalId = emAsistencia.SucursalId;
                        asistencia.Hora = emAsistencia.Hora;
                        asistencia.EmpleadoMovimientoTipoId = emAsistencia.EmpleadoMovimientoTipoId;
                        asistencia.EmpleadoId = emAsistencia.EmpleadoId;
                    }
                    else
                    {
                        emAsistencia.ClienteId = clienteId;
                        db.EmpleadoAsistencias.Add(emAsistencia);
                    }
                    // SaveChangesAsync reports the number of rows written. An update whose values
                    // equal the stored ones writes nothing, so 0 is returned even though the row
                    // exists.
                    int registros = await db.SaveChangesAsync();

                    // The id returned is read from the passed object, not from the tracked row.
                    result = registros > 0 ? emAsistencia.EmpleadoAsistenciaId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }


            return result;
        }
        /// <summary>
        /// Synchronous twin of SaveAsync with the same lookup, copy and return rules;
        /// RegistrarEntradaSalida depends on it.
        /// </summary>
        public int Save(EmpleadoAsistencia emAsistencia, Guid clienteId)
        {
            int result = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    EmpleadoAsistencia asistencia = db.EmpleadoAsistencias.Find(emAsistencia.EmpleadoAsistenciaId, emAsistencia.AppId, clienteId);
                    if (asistencia != null)
                    {
                        asistencia.SucursalId = emAsistencia.SucursalId;
                        asistencia.Hora = emAsistencia.Hora;
                        asistencia.EmpleadoMovimientoTipoId = emAsistencia.EmpleadoMovimientoTipoId;
                        asistencia.EmpleadoId = emAsistencia.EmpleadoId;
                    }
                    else
                    {
                        emAsistencia.ClienteId = clienteId;
                        db.EmpleadoAsistencias.Add(emAsistencia);
                    }
                    int registros = db.SaveChanges();

                    result = registros > 0 ? emAsistencia.EmpleadoAsistenciaId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Descripción: Operación para Eliminar una asistencia
        /// </summary>
        public async Task<int> DeleteAsync(EmpleadoAsistencia emAsis, Guid clienteId)
        {
            int result = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    EmpleadoAsistencia asistencia = await db.EmpleadoAsistencias.FindAsync(emAsis.EmpleadoAsistenciaId, emAsis.AppId, clienteId);
                    // A missing row returns 0 at once, without saving anything.
                    if (asistencia == null)
                    {
                        return 0;
                    }
                    db.EmpleadoAsistencias.Attach(asistencia);
                    // Marking the found entity Deleted makes the next save issue the delete. The
                    // result is the id passed in when a row was removed, otherwise 0.
                    db.Entry(asistencia).State = EntityState.Deleted;

                    var registros = await db.SaveChangesAsync();

                    result = registros > 0 ? emAsis.EmpleadoAsistenciaId : 0;
                }
            }
            catch (Exception ex)
            {
                // As with the save methods, failures are only traced, so 0 is the sole signal of
                // failure.
                Trace.TraceError(ex.Message);
            }

            return result;
        }
    }
}
