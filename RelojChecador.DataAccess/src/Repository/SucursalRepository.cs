/*
 * Implements ISucursalRepository over the Sucursales table, with soft deletion through the
 * nullable IsDeleted flag. The list reads come in async and blocking forms with identical filters,
 * and both return the client's branches whose flag is false or null. The single reads by id ignore
 * the flag, so they still return deleted branches. SaveAsync upserts name, address and flag, and
 * DeleteAsync sets the flag under a RowVersion check. Each call opens its own AppContext and turns
 * an exception into a Trace entry plus an empty list, null or 0.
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
    public class SucursalRepository : ISucursalRepository
    {
        public SucursalRepository()
        {

        }

        public async Task<IEnumerable<Sucursal>> GetAllAsync(Guid clienteId)
        {
            var qry = new List<Sucursal>();

            try
            {
                using (var db = new AppContext())
                {
                    // A null IsDeleted counts as not deleted, so rows created without a value
                    // still appear.
                    qry = await db.Sucursales.Where(p => p.ClienteId == clienteId && (p.IsDeleted == false || p.IsDeleted == null)).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return qry;
        }

        public IEnumerable<Sucursal> GetAll(Guid clienteId)
        {
            var qry = new List<Sucursal>();

            try
            {
                using (var db = new AppContext())
                {
                    // Uses the same filter as GetAllAsync. The two must be kept in step, or sync
                    // and async callers will see different branches.
                    qry = db.Sucursales.Where(p => p.ClienteId == clienteId && (p.IsDeleted == false || p.IsDeleted == null)).ToList();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return qry;
        }

        public async Task<Sucursal> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (var db = new AppContext())
                {
                    // There is no IsDeleted filter here, so a soft-deleted branch is still found
                    // by id.
                    var suc = await db.Sucursales.Where(p => p.SucursalId == id && p.ClienteId == clienteId).FirstOrDefaultAsync();
                    return suc;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        public Sucursal Get(int id, Guid clienteId)
        {
            try
            {
                using (var db = new AppContext())
                {
                    var suc = db.Sucursales.Where(p => p.SucursalId == id && p.ClienteId == clienteId).FirstOrDefault();
                    return suc;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        public async Task<int> SaveAsync(Sucursal suc, Guid clienteId)
        {
            var result = 0;

            try
            {
                using (var db = new AppContext())
                {
                    var item = await db.Sucursales.Where(p => p.SucursalId == suc.SucursalId && p.ClienteId==clienteId).FirstOrDefaultAsync();

                    if (item != null)
                    {
                        item.Nombre = suc.Nombre;
                        item.Domicilio = suc.Domicilio;
                        // IsDeleted is copied from the caller, so an update can both delete and
                        // restore a branch. Passing null also makes the branch visible again in
                        // the list reads.
                        item.IsDeleted = suc.IsDeleted;               
                        
                        db.Sucursales.Attach(item);
                        db.Entry(item).State = EntityState.Modified;
                    }
                    else
                    {
                        // On the insert path the branch is stored under the given client, whatever
                        // ClienteId it carried.
                        suc.ClienteId = clienteId;
                        db.Sucursales.Add(suc);
                    }

                    var registros = await db.SaveChangesAsync();
                    result = registros > 0 ? suc.SucursalId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Marks the branch as deleted through IsDeleted. The caller's RowVersion is checked, so a
        /// stale copy changes nothing and 0 is returned.
        /// </summary>
        public async Task<int> DeleteAsync(Sucursal workItem, Guid clienteId)
        {
            var result = 0;
            try
            {
                using (var db = new AppContext())
                {
                    // If no branch matches, the save is skipped entirely and 0 is returned.
                    var item = await db.Sucursales.Where(p => p.SucursalId == workItem.SucursalId && p.ClienteId == clienteId).FirstOrDefaultAsync();
                    if (item != null)
                    {
                        // Setting the original RowVersion to the caller's value makes the UPDATE
                        // match only if the row is unchanged since the caller read it. Otherwise
                        // EF raises a concurrency exception, which the catch below logs, and the
                        // method returns 0.
                        db.Entry(item).Property(p => p.RowVersion).OriginalValue = workItem.RowVersion;
                        item.IsDeleted = true;
                        result = await db.SaveChangesAsync() > 0 ? item.SucursalId : 0;
                    }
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
