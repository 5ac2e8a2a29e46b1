/*
 * Reads and writes EmpleadoBajaTipo rows for one client, where a row with a null ClienteId is
 * shared by every client. Each method opens and disposes its own AppContext, so no tracked
 * entities carry over between calls. Each method catches and traces its own errors and then
 * returns an empty list, 0 or null, so to the caller a failure looks the same as nothing found or
 * nothing saved.
 */
using RelojChecador.DataAccess;
using RelojChecador.DataAccess.Entities;
using RelojChecador.DataAccess.IRepository;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace RelojChecador.DataAccess.Repository
{
    public class EmpleadoBajaTipoRepository : IEmpleadoBajaTipoRepository
    {
        public EmpleadoBajaTipoRepository()
        {
        }

        public async Task<IEnumerable<EmpleadoBajaTipo>> GetAllAsync(Guid clienteId)
        {
            // Starts empty so that a failed query still returns an empty list rather than null.
            List<EmpleadoBajaTipo> qry = new List<EmpleadoBajaTipo>();
            try
            {
                using (AppContext db = new AppContext())
                {
                    // The client's rows and the shared defaults (null ClienteId), without deleted
                    // ones; a null IsDeleted counts as not deleted.
                    qry = await db.EmpleadoBajaTipos.Where(p => (p.ClienteId == clienteId || p.ClienteId == null) && (p.IsDeleted == false || p.IsDeleted == null)).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }

            return qry;

        }

        public async Task<int> SaveAsync(EmpleadoBajaTipo tipo, Guid clienteId)
        {
            int result = 0;
            try
            {
                using (var db = new AppContext())
                {
                    // Looks the row up by primary key for any client, so an unknown id (for
                    // example 0) leads to the insert branch.
                    var query = await db.EmpleadoBajaTipos.FindAsync(tipo.EmpleadoBajaTipoId);
                    // Refuses to write to another client's row, and also to a shared row, because
                    // a null ClienteId never equals clienteId.
                    if (query != null && query.ClienteId != clienteId)
                    {
                        return result;
                    }
                    if (query != null)
                    {
                        // Only Nombre changes here and IsDeleted keeps its stored value, so a row
                        // that was marked deleted stays deleted after a rename.
                        query.Nombre = tipo.Nombre;
                        query.ClienteId = clienteId;
                        db.EmpleadoBajaTipos.Attach(query);
                        db.Entry(query).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        tipo.ClienteId = clienteId;
                        tipo.IsDeleted = false;
                        db.EmpleadoBajaTipos.Add(tipo);
                    }
                    int registros = await db.SaveChangesAsync();
                    // Returns the id held by tipo: on an update it equals the id that was found,
                    // and on an insert it is whatever key tipo holds after saving.
                    result = registros > 0 ? tipo.EmpleadoBajaTipoId : 0; 
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Marks the client's own reason as deleted; a shared or another client's row does not
        /// match, and 0 is returned.
        /// </summary>
        public async Task<int> DeleteAsync(int empleadoBajaTipoId, Guid clienteId)
        {
            int result = 0;
            try
            {
                using (var db = new AppContext())
                {
                    var query = await db.EmpleadoBajaTipos.FirstOrDefaultAsync(p => p.EmpleadoBajaTipoId == empleadoBajaTipoId && p.ClienteId == clienteId);
                    if (query != null)
                    {
                        query.IsDeleted = true;
                        // The id comes back only when SaveChanges reports at least one written
                        // row, and 0 otherwise.
                        result = await db.SaveChangesAsync() > 0 ? empleadoBajaTipoId : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return result;
        }

        public async Task<EmpleadoBajaTipo> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (var db = new AppContext())
                {
                    // Unlike GetAllAsync, this query does not filter on IsDeleted, so a row marked
                    // deleted is still returned by its id.
                    return await db.EmpleadoBajaTipos.Where(p => p.EmpleadoBajaTipoId == id && (p.ClienteId == clienteId || p.ClienteId == null)).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            // Reached only when the query throws.
            return null;
        }
    }
}
