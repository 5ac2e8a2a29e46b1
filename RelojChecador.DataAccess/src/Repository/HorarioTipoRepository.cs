/*
 * Reads the HorarioTipo lookup table, which is not filtered by client, on a fresh AppContext for
 * each call.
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
    public class HorarioTipoRepository
    {
        public async Task<HorarioTipo> GetAsync(int id)
        {
            try
            {
                using (var db = new AppContext())
                {
                    // Returns null both when no type has this id and when the query throws.
                    return await db.HorarioTipos.Where(p => p.HorarioTipoId == id).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        public async Task<IEnumerable<HorarioTipo>> GetAllAsync()
        {
            try
            {
                using (var db = new AppContext())
                {
                    return await db.HorarioTipos.Select(p => p).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            // The client-scoped list reads fall back to an empty list, but a caught failure here
            // returns null, so callers must check for null.
            return null;
        }
    }
}
