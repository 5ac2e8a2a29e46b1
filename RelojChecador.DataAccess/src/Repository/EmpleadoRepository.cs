/*
 * Reads and writes one client's employee rows through Entity Framework. Every public method opens
 * and disposes its own AppContext, so returned entities outlive their context. Reads filter by
 * ClienteId and eager-load related rows where callers need them. SaveAsync updates an existing
 * employee, or inserts a new one with a random five-digit Clave and, if none was given, a 13-digit
 * badge code from Get_NewCodigoGafetAsync, which uses _checksum_ean13 for the last digit.
 * DeleteAsync deactivates rather than removes, shifting earlier leave dates and reasons into
 * history slots, and most methods turn any exception into a Trace log plus an empty list, null or
 * 0.
 */
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.IRepository;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Diagnostics;
using System.Data.SqlClient;

namespace RelojChecador.DataAccess.Repository
{
    public class EmpleadoRepository : IEmpleadoRepository
    {
        /// <summary>
        /// Only DeleteAsync uses this, to turn the leave-type id into the name stored in
        /// MotivoUltimaBaja.
        /// </summary>
        IEmpleadoBajaTipoRepository _empleadoBajaTipoRepository = new EmpleadoBajaTipoRepository();
        public EmpleadoRepository()
        {
        }

        /// <summary>
        /// esActivo defaults to true, and passing false lists the client's inactive employees
        /// instead. An exception yields the empty list, so callers can't tell a failure from no
        /// rows.
        /// </summary>
        public async Task<List<Empleado>> GetAllAsync(Guid clienteId, bool? esActivo = true)
        {
            var qry = new List<Empleado>();
            try
            {
                using (AppContext db = new AppContext())
                {
                    qry = await db.Empleados.Where(p => p.ClienteId == clienteId && p.EsActivo == esActivo).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return qry;
        }

        public async Task<List<Empleado>> GetAllByRowVersion(byte[] rowVersion, Guid clienteId)
        {
            var qry = new List<Empleado>();
            try
            {
                using (AppContext db = new AppContext())
                {                
                    // The raw query selects rows whose RowVersion is greater than the caller's
                    // value for every client. The client filter is applied afterwards, in memory,
                    // on the loaded list.
                    var objs = db.Empleados.SqlQuery("SELECT * FROM Empleado WHERE RowVersion > @version", new SqlParameter("version", rowVersion));
                    qry = (await objs.ToListAsync()).Where(p => p.ClienteId == clienteId).ToList();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return qry;
        }

        public async Task<List<Empleado>> GetEmpleadoContratos(int dias, Guid clienteId)
        {
            var empleados = new List<Empleado>();
            // A contract is listed once its end falls on or before now plus dias. With a 90-day
            // Duracion and FechaUltimaAlta 85 days ago, the end is 5 days ahead, so it is listed
            // for dias of 5 or more. A negative dias lists only contracts that ended at least that
            // many days ago.
            var fechaComparacion = DateTime.Now.AddDays(dias);
            try
            {
                using (AppContext db = new AppContext())
                {
                    // Contrato is eager-loaded because the end-date test below runs in memory on
                    // the loaded list and reads p.Contrato.Duracion.
                    var datos = await db.Empleados.Include("Contrato").Where(p => p.ClienteId == clienteId && p.EsActivo.Value).ToListAsync();
                    // An employee with no contract, duration or hire date has no due date to report.
                    empleados = new List<Empleado>(datos.Where(p => p.FechaUltimaAlta.HasValue && p.Contrato?.Duracion != null && p.FechaUltimaAlta.Value.AddDays(p.Contrato.Duracion.Value) <= fechaComparacion));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return empleados;
        }

        public async Task<Empleado> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (AppContext db = new AppContext())
                {
                    // Both place chains are eager-loaded down to Pais, so callers can read
                    // municipality, state and country from the returned entity. The result is null
                    // when the id doesn't exist or belongs to another client.
                    var em = await db.Empleados.Include("Municipio").Include("Municipio.Estado").Include("Municipio.Estado.Pais")
                                    .Include("LugarNacimiento").Include("LugarNacimiento.Estado").Include("LugarNacimiento.Estado.Pais").Where(p => p.ClienteId == clienteId && p.EmpleadoId == id).FirstOrDefaultAsync();
                    return em;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This is a synchronous lookup by Codigo within the client. It returns null when nothing
        /// matches or the query throws.
        /// </summary>
        public Empleado Get_CodigoGafet(double id, Guid clienteId)
        {
            try
            {
                using (AppContext db = new AppContext())
                {
                    return db.Empleados.Where(p => p.Codigo == id && p.ClienteId == clienteId).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The code is "205" followed by the decimal text of nine random bytes, cut to 12
        /// characters, with the check digit appended. Nine bytes give at least nine digits, so the
        /// text always reaches 12 characters: bytes 7, 140, 3, … give "2057140003…" style text
        /// whose first 12 characters are kept.
        /// </summary>
        public async Task<double> Get_NewCodigoGafetAsync(Guid clienteId)
        {
            double ean13 = -1;
            int verificador = 0;
            var rnd = new Random();
            var numeros = new Byte[9];
            rnd.NextBytes(numeros);

            while (ean13 == -1)
            {
                var sb = new StringBuilder();
                sb.Append("205");
                for (int i = 0; i < numeros.Length; i++)
                {
                    sb.Append(numeros[i].ToString());
                }
                sb = new StringBuilder(sb.ToString().Substring(0, 12));
                verificador = _checksum_ean13(sb.ToString());
                // The 13-digit text is parsed to double, the type of Codigo. Thirteen digits lie
                // well within the range a double holds exactly.
                ean13 = double.Parse(sb.Append(verificador.ToString()).ToString());
            }

            // The clash check looks at every employee's Codigo regardless of client. On a clash
            // the method calls itself for a fresh code, and with no try/catch here, database
            // errors reach the caller.
            using (AppContext db = new AppContext())
            {
                var obj = db.Empleados.Where(p => p.Codigo == ean13);
                if (obj != null && obj.Count() > 0)
                {
                    ean13 = await Get_NewCodigoGafetAsync(clienteId);
                }
            }

            return ean13;
        }

        /// <summary>
        /// Updates the row matching both em.EmpleadoId and clienteId, or inserts em when none
        /// matches, so an id owned by another client leads to an insert. The result is the employee
        /// id when the save wrote rows, and 0 otherwise, including for a null em, whose exception
        /// is caught and logged.
        /// </summary>
        public async Task<int> SaveAsync(Empleado em, Guid clienteId)
        {
            var result = 0;
            try
            {
                if (em == null)
                {
                    throw new NullReferenceException("Empleado null");
                }
                using (AppContext db = new AppContext())
                {
                    Empleado current = await db.Empleados.FirstOrDefaultAsync(p => p.EmpleadoId == em.EmpleadoId && p.ClienteId == clienteId);
                    if (current != null)
                    {

                        // The editable fields are copied onto the loaded row. FechaAltaExpediente
                        // is not among them, so the original intake date is kept.
                        current.Clave = em.Clave;
                        current.Codigo = em.Codigo;
                        current.Nombre = em.Nombre;
                        current.ApellidoPaterno = em.ApellidoPaterno;
                        current.ApellidoMaterno = em.ApellidoMaterno;
                        current.FechaNacimiento = em.FechaNacimiento;
                        current.DuracionContrato = em.DuracionContrato;

                        current.FechaUltimaAlta = em.FechaUltimaAlta;
                        current.FechaUltimaAlta1 = em.FechaUltimaAlta1;
                        current.FechaUltimaAlta2 = em.FechaUltimaAlta2;

                        current.FechaUltimaBaja = em.FechaUltimaBaja;
                        current.FechaUltimaBaja1 = em.FechaUltimaBaja1;
                        current.FechaUltimaBaja2 = em.FechaUltimaBaja2;

                        current.MotivoUltimaBaja = em.MotivoUltimaBaja;
                        current.MotivoUltimaBaja1 = em.MotivoUltimaBaja1;
                        current.MotivoUltimaBaja2 = em.MotivoUltimaBaja2;

                        current.NoCuenta = em.NoCuenta;
                        current.ClabeInterbancaria = em.ClabeInterbancaria;
                        current.CURP = em.CURP;
                        current.IMSS = em.IMSS;
                        current.RFC = em.RFC;

                        current.Celular = em.Celular;
                        current.Telefono = em.Telefono;
                        current.Telefono1 = em.Telefono1;
                        current.Domicilio = em.Domicilio;
                        current.Telefono1 = em.Telefono1;

                        current.EsActivo = em.EsActivo;
                        current.EsMasculino = em.EsMasculino;
                        current.EstadoCivilId = em.EstadoCivilId;
                        current.EsSindicalizado = em.EsSindicalizado;
                        current.EsTrabajadorPermanente = em.EsTrabajadorPermanente;
                        current.PresentoSolicitud = em.PresentoSolicitud;
                        current.HojaIMSS = em.HojaIMSS;
                        current.ActaNacimiento = em.ActaNacimiento;
                        current.INE = em.INE;
                        current.ComprobanteDomicilio = em.ComprobanteDomicilio;
                        current.EntregoCURP = em.EntregoCURP;
                        current.CartaRecomendacion = em.CartaRecomendacion;
                        current.FirmoReglamento = em.FirmoReglamento;
                        current.CartaMenores = em.CartaMenores;
                        current.Domicilio = em.Domicilio;
                        current.Colonia = em.Colonia;
                        current.CodigoPostal = em.CodigoPostal;
                        current.MunicipioId = em.MunicipioId;
                        current.PuestoId = em.PuestoId;
                        current.LugarNacimientoId = em.LugarNacimientoId;
                        current.EstadoNacimientoId = em.EstadoNacimientoId;
                        // The modification stamp comes from the local clock, not from em.
                        current.FechaUltimaModificacion = DateTime.Now;
                        current.ContratoId = em.ContratoId;
                        current.Email = em.Email;
                        current.GrupoId = em.GrupoId;
                        // ClienteId is reset to the caller's client, so an update can't move a row
                        // to another client.
                        current.ClienteId = clienteId;

                        current.Usuario = em.Usuario;
                        current.Contrasenia = em.Contrasenia;

                        // Marking the entity Modified makes SaveChanges write every mapped column,
                        // so an update counts as a written row even when no value changed.
                        db.Empleados.Attach(current);
                        db.Entry(current).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // The new Clave is "5" plus the decimal text of five random bytes, cut to
                        // five characters. Bytes 12, 200, … give "512200…" and Clave 51220, so the
                        // value always lies from 50000 to 59999.
                        var rnd = new Random();
                        var numeros = new Byte[5];
                        rnd.NextBytes(numeros);

                        var clave = new StringBuilder();
                        clave.Append("5");
                        for (int i = 0; i < numeros.Length; i++)
                        {
                            clave.Append(numeros[i].ToString());
                        }

                        clave = new StringBuilder(clave.ToString().Substring(0, 5));

                        // A Codigo supplied by the caller is kept; only a missing one is
                        // generated.
                        if (em.Codigo == null)
                        {
                            em.Codigo = await Get_NewCodigoGafetAsync(clienteId);
                        }
                        // New employees always start active, with the intake date set to now and
                        // the caller's client.
                        em.EsActivo = true;
                        em.Clave = int.Parse(clave.ToString());
                        em.FechaAltaExpediente = DateTime.Now;
                        em.ClienteId = clienteId;
                        db.Empleados.Add(em);
                    }

                    var registros = await db.SaveChangesAsync();
                    // em.EmpleadoId is read after the save, so on insert it carries whatever key
                    // the save assigned.
                    result = registros > 0 ? em.EmpleadoId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Marks the employee inactive instead of removing the row, recording fechaBaja and the
        /// leave type's Nombre. It returns id on success, and 0 when the employee isn't found for
        /// the client or anything throws.
        /// </summary>
        public async Task<int> DeleteAsync(int id, int empleadoBajaTipoId, DateTime fechaBaja, Guid clienteId)
        {
            var result = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    Empleado current = await db.Empleados.Where(p => p.ClienteId == clienteId && p.EmpleadoId == id).FirstOrDefaultAsync();
                    var tipoBaja = await _empleadoBajaTipoRepository.GetAsync(empleadoBajaTipoId, clienteId);

                    if (current == null)
                    {
                        return 0;
                    }

                    // Dates shift down one slot: with Baja A, Baja1 B and Baja2 C, the result is
                    // Baja fechaBaja, Baja1 A and Baja2 B, and C is dropped. When Baja1 is empty,
                    // Baja2 keeps its old value.
                    if (current.FechaUltimaBaja != null)
                    {
                        if (current.FechaUltimaBaja1 != null)
                        {
                            current.FechaUltimaBaja2 = current.FechaUltimaBaja1;
                        }

                        current.FechaUltimaBaja1 = current.FechaUltimaBaja;
                    }

                    // Reasons shift the same way, except that an empty string counts as absent,
                    // just like null.
                    if (!string.IsNullOrEmpty(current.MotivoUltimaBaja))
                    {
                        if (!string.IsNullOrEmpty(current.MotivoUltimaBaja1))
                        {
                            current.MotivoUltimaBaja2 = current.MotivoUltimaBaja1;
                        }

                        current.MotivoUltimaBaja1 = current.MotivoUltimaBaja;
                    }

                    current.FechaUltimaBaja = fechaBaja;
                    current.MotivoUltimaBaja = tipoBaja.Nombre;
                    current.EsActivo = false;

                    db.Empleados.Attach(current);
                    db.Entry(current).State = System.Data.Entity.EntityState.Modified;
                    var registros = await db.SaveChangesAsync();
                    result = registros > 0 ? id : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Computes the EAN-13 check digit. Reading the digits by 1-based position from the right
        /// end down, even positions weigh 3 and odd positions 1, and the result brings the sum up
        /// to a multiple of 10. For "400638133393", the odd positions sum to 20 and the even ones
        /// to 23, giving 20 + 69 = 89 and a check digit of (10 - 9) % 10 = 1. A non-digit character
        /// makes Convert.ToInt32 throw.
        /// </summary>
        private Int32 _checksum_ean13(string data)
        {
            Int32 par = 0;
            Int32 v = 0;
            for (int i = data.Length; i >= 1; i--)
            {
                v = Convert.ToInt32(data.Substring(i - 1, 1));
                if (i % 2 == 0)
                    par += v * 3;
                else
                    par += v;
            }
            return (10 - par % 10) % 10;
        }

        /// <summary>
        /// Returns the client's employee whose Usuario matches and whose Contrasenia equals
        /// password exactly. It returns null when no row qualifies or the query throws.
        /// </summary>
        public Empleado Get_ByUserPassword(string usuario, string password, Guid clienteId)
        {
            try
            {
                using (AppContext db = new AppContext())
                {
                    // The password is compared here, case-sensitively, since the server's collation ignores case.
                    return db.Empleados.Where(p => String.Compare(p.Usuario, usuario, false) == 0 && p.ClienteId == clienteId).AsEnumerable().FirstOrDefault(p => p.Contrasenia == password);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }
    }
}
