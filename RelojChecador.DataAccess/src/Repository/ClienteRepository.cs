/*
 * Reads and writes Cliente rows, and each call opens its own AppContext and disposes it before
 * returning, so returned entities are no longer tracked. Errors are caught and written with
 * Trace.TraceError, and callers see Guid.Empty or null instead of an exception, so they must check
 * for those values.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using RelojChecador.DataAccess.IRepository;
using RelojChecador.DataAccess.Entities;
using System.Diagnostics;

namespace RelojChecador.DataAccess.Repository
{
    public class ClienteRepository : IClienteRepository
    {
        public ClienteRepository()
        {
        }

        /// <summary>
        /// Updates or inserts based on whether ClienteId already exists. It returns the client's id
        /// when SaveChanges writes at least one row, and Guid.Empty otherwise or on any error.
        /// </summary>
        public async Task<Guid> SaveAsync(Cliente cliente)
        {
            Guid valor = Guid.Empty;

            try
            {
                using (AppContext db = new AppContext())
                {
                    var item = await db.Clientes.FindAsync(cliente.ClienteId);
                    if (item != null)
                    {
                        var person = item;
                        if (person != null)
                        {

                            // The update copies FechaContratacion from the caller as well, so a
                            // caller that leaves it unset overwrites the stored date. The
                            // RowVersion used for the concurrency check is the value just loaded,
                            // not one the caller holds.
                            person.Nombre = cliente.Nombre;
                            person.Apellidos = cliente.Apellidos;
                            person.Empresa = cliente.Empresa;
                            person.Email = cliente.Email;
                            person.Newsletter = cliente.Newsletter;
                            person.Telefono = cliente.Telefono;
                            person.Telefono1 = cliente.Telefono1;

                            person.NoRegistroFiscal = cliente.NoRegistroFiscal;
                            person.NoEmpleadoContratados = cliente.NoEmpleadoContratados;
                            person.FechaContratacion = cliente.FechaContratacion;
                            person.NoMesesContratados = cliente.NoMesesContratados;
                            person.NoEmpleadoDisponibles = cliente.NoEmpleadoDisponibles;
                            person.NoMovimientosDisponibles = cliente.NoMovimientosDisponibles;
                            person.IsTrail = cliente.IsTrail;

                            // The entity is already tracked from FindAsync, so Attach leaves it as
                            // it is. Setting it to Modified marks every property, so the UPDATE
                            // writes all columns and counts as one row even when no value changed.
                            db.Clientes.Attach(person);
                            db.Entry(person).State = System.Data.Entity.EntityState.Modified;
                        }

                    }
                    else
                    {
                        // A new key is always generated here, so an id the caller supplied that
                        // was not found is replaced, and the new id is what gets returned.
                        cliente.ClienteId = Guid.NewGuid();
                        cliente.FechaContratacion = DateTime.Now;
                        db.Clientes.Add(cliente);
                    }
                   
                    int result = await db.SaveChangesAsync();
                    valor = result > 0 ? cliente.ClienteId : Guid.Empty;

                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return valor;
        }

        /// <summary>
        /// Returns the client, or null if no row has this id or the lookup throws.
        /// </summary>
        public async Task<Cliente> GetAsync(Guid clienteId)
        {
            try
            {
                using (AppContext db = new AppContext())
                {

                    var qry = await db.Clientes.FindAsync(clienteId);
                    return qry;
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
