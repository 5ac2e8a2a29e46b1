/*
 * Stores each client's groups through Entity Framework, with every method opening its own
 * AppContext. Deletion is soft: DeleteAsync sets EsEliminado, and both reads skip rows where it is
 * true while treating null as not deleted. Exceptions are logged with Trace and turned into 0, an
 * empty list or null.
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
    public class GrupoRepository
    {
        public GrupoRepository()
        {
        }

        /// <summary>
        /// Only Nombre changes on an existing group. When no row matches both GrupoId and
        /// clienteId, grupo is inserted under clienteId. The result is GrupoId after a save that
        /// wrote rows, and 0 otherwise.
        /// </summary>
        public async Task<int> SaveAsync(Grupo grupo, Guid clienteId)
        {
            var result = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    Grupo current = await db.Grupos.FirstOrDefaultAsync(p => p.GrupoId == grupo.GrupoId && p.ClienteId == clienteId);
                    if (current != null)
                    {
                        current.Nombre = grupo.Nombre;
                        db.Grupos.Attach(current);
                        db.Entry(current).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        grupo.ClienteId = clienteId;
                        db.Grupos.Add(grupo);
                    }

                    var registros = await db.SaveChangesAsync();
                    result = registros > 0 ? grupo.GrupoId : 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// An unknown id leaves nothing to save, so SaveChangesAsync returns 0 and so does the
        /// method. An already deleted group is written again and still returns id.
        /// </summary>
        public async Task<int> DeleteAsync(int id, Guid clienteId)
        {
            var result = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    Grupo current = await db.Grupos.FirstOrDefaultAsync(p => p.GrupoId == id && p.ClienteId == clienteId);
                    if (current != null)
                    {
                        current.EsEliminado = true;
                        db.Grupos.Attach(current);
                        db.Entry(current).State = System.Data.Entity.EntityState.Modified;
                    }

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

        public async Task<IEnumerable<Grupo>> GetAllAsync(Guid clienteId)
        {
            var qry = new List<Grupo>();
            try
            {
                using (AppContext db = new AppContext())
                {
                    // EsEliminado is nullable, so null is tested explicitly; a test against false
                    // alone would leave out rows that were never marked.
                    qry = await db.Grupos.Where(p => p.ClienteId == clienteId && (p.EsEliminado == false || p.EsEliminado == null)).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return qry;
        }

        public async Task<Grupo> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (AppContext db = new AppContext())
                {
                    // Returns null for a deleted group, one owned by another client, or a query
                    // that throws.
                    var qry = await db.Grupos.Where(p => p.GrupoId == id && p.ClienteId == clienteId && (p.EsEliminado == false || p.EsEliminado == null)).FirstOrDefaultAsync();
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
