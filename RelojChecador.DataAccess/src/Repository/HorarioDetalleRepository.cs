/*
 * Reads and upserts HorarioDetalle rows for one client, and each method opens its own AppContext,
 * so no tracked state is shared between calls. Both reads filter by clienteId, one also by
 * HorarioId, and return an empty list when the query throws. SaveAsync looks the row up by id
 * within the client, then either copies the day and hour fields onto it or inserts the given
 * object, and returns the saved id or 0.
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
    public class HorarioDetalleRepository
    {
        public HorarioDetalleRepository()
        {

        }

        public async Task<List<HorarioDetalle>> GetAllAsync(Guid clienteId)
        {
            // Set up front so that a failed query returns an empty list, not null.
            var qry = new List<HorarioDetalle>();

            try
            {
                using (var db = new AppContext())
                {
                    qry = await db.HorarioDetalles.Where(p => p.ClienteId==clienteId).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return qry;
        }

        public async Task<List<HorarioDetalle>> GetAllByHorarioIdAsync(int horarioId, Guid clienteId)
        {
            var qry = new List<HorarioDetalle>();

            try
            {
                using (var db = new AppContext())
                {
                    qry = await db.HorarioDetalles.Where(p => p.ClienteId == clienteId && p.HorarioId == horarioId).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return qry;
        }

        public async Task<int> SaveAsync(HorarioDetalle detalle, Guid clienteId)
        {
            var result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    // The lookup is scoped to clienteId, so an id that exists only under another
                    // client finds nothing and falls through to the insert branch.
                    var item = await db.HorarioDetalles.FirstOrDefaultAsync(p => p.HorarioDetalleId == detalle.HorarioDetalleId && p.ClienteId == clienteId);

                    if (item != null)
                    {
                        item.NumeroDia = detalle.NumeroDia;
                        item.HoraInicio = detalle.HoraInicio;
                        item.HoraFin = detalle.HoraFin;

                        db.HorarioDetalles.Attach(item);
                        db.Entry(item).State = EntityState.Modified;
                    }
                    else
                    {
                        // In this branch the caller's ClienteId is overwritten, so the new row is
                        // stored under the client passed in.
                        detalle.ClienteId = clienteId;
                        db.HorarioDetalles.Add(detalle);
                    }

                    var registros = await db.SaveChangesAsync();
                    // registros counts the rows written, so a save that writes nothing returns 0,
                    // and so does a caught exception.
                    result = registros > 0 ? detalle.HorarioDetalleId : 0;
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
