/*
 * Manages Horario rows per client, with soft deletion through EsActivo. Both reads return only the
 * client's active schedules; on a caught exception the list read falls back to an empty list and
 * the single lookup to null. SaveAsync updates the client's schedule found by id, whether active
 * or not, or inserts the given one as active. DeleteAsync clears EsActivo instead of removing the
 * row. Each method uses its own AppContext and logs failures with Trace instead of throwing.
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
    public class HorarioRepository
    {
        public HorarioRepository()
        {

        }

        public async Task<List<Horario>> GetAllAsync(Guid clienteId)
        {
            var qry = new List<Horario>();

            try
            {
                using (var db = new AppContext())
                {
                    qry = await db.Horarios.Where(p => p.ClienteId==clienteId && p.EsActivo == true).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return qry;
        }

        public async Task<Horario> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (var db = new AppContext())
                {
                    return await db.Horarios.Where(p => p.HorarioId == id && p.ClienteId == clienteId && p.EsActivo == true).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        public async Task<int> SaveAsync(Horario horario, Guid clienteId)
        {
            var result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    // This lookup has no EsActivo filter, so an inactive schedule is still
                    // updated, and copying horario.EsActivo lets a save reactivate it.
                    var item = await db.Horarios.FirstOrDefaultAsync(p => p.HorarioId == horario.HorarioId && p.ClienteId == clienteId);

                    if (item != null)
                    {
                        item.Nombre = horario.Nombre;
                        item.Notas = horario.Notas;
                        item.EsActivo = horario.EsActivo;
                        item.EsHorarioFlexible = horario.EsHorarioFlexible;
                        item.FechaVigenciaInicio = horario.FechaVigenciaInicio;
                        item.FechaVigenciaFin = horario.FechaVigenciaFin;
                        item.TipoRepeticionId = horario.TipoRepeticionId;
                        
                        db.Horarios.Attach(item);
                        db.Entry(item).State = EntityState.Modified;
                    }
                    else
                    {
                        horario.ClienteId = clienteId;
                        // New schedules start active whatever the caller set, so GetAllAsync
                        // returns them right away.
                        horario.EsActivo = true;
                        db.Horarios.Add(horario);
                    }

                    var registros = await db.SaveChangesAsync();
                    // On update this equals the id that was looked up. On insert it is read from
                    // horario after SaveChangesAsync, which is where EF writes back a generated
                    // key.
                    result = registros > 0 ? horario.HorarioId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Soft delete: the row stays in the table with EsActivo false, so GetAsync and GetAllAsync
        /// stop returning it while SaveAsync can still reach it.
        /// </summary>
        public async Task<int> DeleteAsync(int id, Guid clienteId)
        {
            var result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    var item = await db.Horarios.FirstOrDefaultAsync(p => p.HorarioId == id && p.ClienteId == clienteId);

                    if (item != null)
                    {
                        item.EsActivo = false;

                        db.Horarios.Attach(item);
                        db.Entry(item).State = EntityState.Modified;
                    }

                    // When no matching row exists, nothing is pending, SaveChangesAsync returns 0
                    // and the method returns 0.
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
    }
}
