/*
 * Reads and writes TipoRepeticion rows, opening a new AppContext for each call so that no tracked
 * entities or connections outlive a method. Both methods catch every exception, write only its
 * message to Trace, and return a neutral value instead: an empty list or 0.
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
    public class TipoRepeticionRepository
    {
        public TipoRepeticionRepository()
        {
        }

        /// <summary>
        /// Returns every TipoRepeticion row. If the query throws, the caller gets the empty list
        /// created before the try.
        /// </summary>
        public async Task<List<TipoRepeticion>> GetAllAsync(Guid clienteId)
        {
            var qry = new List<TipoRepeticion>();
            try
            {
                using (var db = new AppContext())
                {


                    qry = await db.TipoRepeticiones.Select(p => p).ToListAsync();
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
            }
            return qry;
        }

        public async Task<int> SaveAsync(TipoRepeticion tipoRepeticion)
        {
            int result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    var q = await db.TipoRepeticiones.FirstOrDefaultAsync(p => p.TipoRepeticionId == tipoRepeticion.TipoRepeticionId);

                    if (q != null)
                    {
                        // An existing row only has its Nombre overwritten, so any other field on
                        // the passed object is not saved on this path.
                        q.Nombre = tipoRepeticion.Nombre;

                        db.TipoRepeticiones.Attach(q);
                        db.Entry(q).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        // No row matched the TipoRepeticionId, so the passed object itself is
                        // inserted and becomes tracked by this context.
                        db.TipoRepeticiones.Add(tipoRepeticion);
                    }

                    var intSaved = await db.SaveChangesAsync();


                    // Returns the passed object's TipoRepeticionId when at least one row was
                    // written, and 0 otherwise, including after a caught exception.
                    result = intSaved > 0 ? tipoRepeticion.TipoRepeticionId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return result;
        }
    }
}
