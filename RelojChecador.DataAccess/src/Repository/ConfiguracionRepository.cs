/*
 * Reads and saves the Configuracion settings that belong to a client, with each method using its
 * own short-lived context. Any exception is traced and turned into null or 0, so callers cannot
 * tell a failure from a missing row.
 */
using System;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;
using System.Linq;
using System.Data.Entity;
using System.Diagnostics;

namespace RelojChecador.DataAccess.Repository
{
    public class ConfiguracionRepository
    {
        /// <summary>
        /// There is no ordering, so if several rows share this ClienteId, the query does not define
        /// which one is returned.
        /// </summary>
        public async Task<Configuracion> GetAsync(Guid clienteId)
        {

            try
            {
                using (AppContext db = new AppContext())
                {
                    var qry = await (from p in db.Configuraciones
                                     where p.ClienteId == clienteId
                                     select p).FirstOrDefaultAsync();

                    return qry;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Looks up by key alone, with no client filter, so any client's configuration can be
        /// returned.
        /// </summary>
        public async Task<Configuracion> GetAsync(int id)
        {

            try
            {
                using (AppContext db = new AppContext())
                {
                    var qry = await (from p in db.Configuraciones
                                     where p.ConfiguracionId == id
                                     select p).FirstOrDefaultAsync();

                    return qry;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// The existing row is only updated when both the id and the client match. For example,
        /// item id 3 belonging to another client goes to the insert branch and becomes a new row
        /// for clienteId.
        /// </summary>
        public async Task<int> SaveAsync(Configuracion item, Guid clienteId)
        {
            int valor = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    var existeDato = await (from p in db.Configuraciones
                                            where p.ConfiguracionId == item.ConfiguracionId
                                            && p.ClienteId == clienteId
                                            select p).FirstOrDefaultAsync();

                    if (existeDato != null)
                    {
                        // Only these three settings are copied onto the stored row, and its
                        // ClienteId and other columns keep their stored values.
                        existeDato.MinutosParaRetardo = item.MinutosParaRetardo;
                        existeDato.TiempoUltimaEntrada = item.TiempoUltimaEntrada;
                        existeDato.FrecuenciaActualizacionSucursales = item.FrecuenciaActualizacionSucursales;

                        db.Configuraciones.Attach(existeDato);
                        db.Entry(existeDato).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        item.ClienteId = clienteId;
                        db.Configuraciones.Add(item);
                    }

                    int result = await db.SaveChangesAsync();
                    // After SaveChanges, EF writes any store-generated key back into item, and on
                    // update item already carries the matched id. The method returns 0 when
                    // nothing was written or an error was caught.
                    valor = result > 0 ? item.ConfiguracionId : 0;

                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return valor;
        }
    }
}
