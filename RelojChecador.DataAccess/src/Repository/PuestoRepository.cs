/*
 * Implements IPuestoRepository over the Puestos table, scoping every lookup and write by clienteId
 * and opening a new AppContext for each call. Reads return null when the query throws. SaveAsync
 * updates only the Nombre of an existing position, or inserts the given one under the client.
 * DeleteAsync detaches employees from the position before removing it, and the writes return the
 * affected id or 0.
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
    public class PuestoRepository : IPuestoRepository
    {
        public PuestoRepository()
        {

        }
        public async Task<Puesto> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (var db = new AppContext())
                {
                    // Returns null when the id does not exist for this client or when the query
                    // throws.
                    return  await  db.Puestos.Where(p => p.PuestoId == id && p.ClienteId == clienteId).FirstOrDefaultAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        public async Task<IEnumerable<Puesto>> GetAllAsync(Guid clienteId)
        {
            try
            {
                using (var db = new AppContext())
                {
                    return await db.Puestos.Where(p=> p.ClienteId==clienteId).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return null;
        }

        public async Task<int> SaveAsync(Puesto puesto, Guid clienteId)
        {
            var result = 0;

            try
            { 
                using (var db = new AppContext())
                {
                    // An id not found for this client leads to the insert branch, so the same call
                    // serves both create and edit.
                    var item = await db.Puestos.FirstOrDefaultAsync(p => p.PuestoId == puesto.PuestoId && p.ClienteId == clienteId);

                    if (item != null)
                    {
                        item.Nombre = puesto.Nombre;
                        db.Puestos.Attach(item);
                        db.Entry(item).State = EntityState.Modified;
                    }
                    else
                    {
                        puesto.ClienteId = clienteId;
                        db.Puestos.Add(puesto);
                    }

                    var registros = await db.SaveChangesAsync();
                    result = registros > 0 ? puesto.PuestoId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        public async Task<int> DeleteAsync(int id, Guid clienteId)
        {
            var result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    var entity = await db.Puestos.Where(p => p.PuestoId == id && p.ClienteId == clienteId).FirstOrDefaultAsync();
                    var itemToRemove = entity;

                    if (itemToRemove != null)
                    {
                        // Only the Empleados that point at this position are touched. Their
                        // PuestoId is set to null and saved first, so no employee row still
                        // references the position when it is deleted.
                        var empleados = await db.Empleados.Where(p => p.PuestoId == id).ToListAsync();
                        empleados.ForEach(p => { p.PuestoId = null; });
                        await db.SaveChangesAsync();

                        db.Puestos.Remove(itemToRemove);
                        db.Entry(itemToRemove).State = EntityState.Deleted;
                    }
                    // This second save performs the delete, and only its count decides the result.
                    // An id with no match for the client runs an empty save and returns 0.
                    var lastIdToDeleted = await db.SaveChangesAsync();
                    result = lastIdToDeleted > 0 ? id : 0;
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
