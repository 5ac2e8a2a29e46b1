/*
 * Manages Contrato rows scoped to one client, where every query filters by ClienteId and each
 * method opens and disposes its own context. Deletion is soft, setting EsEliminado, and both read
 * methods leave flagged rows out. Errors are traced and returned as 0, an empty list or null
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using RelojChecador.DataAccess.IRepository;
using RelojChecador.DataAccess.Entities;
using System.Diagnostics;

namespace RelojChecador.DataAccess.Repository
{
    public class ContratoRepository : IContratoRepository
    {
        public ContratoRepository()
        {
        }

        /// <summary>
        /// Upserts on the pair of ContratoId and ClienteId. An id that exists only under another
        /// client is not matched, so the contract is inserted as a new row for clienteId. The
        /// update also copies EsEliminado, so a save can hide or restore a contract.
        /// </summary>
        public async Task<int> SaveAsync(Contrato contrato, Guid clienteId)
        {
            int valor = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    var existeContrato = await (from p in db.Contratos
                                           where p.ContratoId == contrato.ContratoId
                                           && p.ClienteId == clienteId
                                           select p).FirstOrDefaultAsync();

                    if (existeContrato != null)
                    {
                        existeContrato.Nombre = contrato.Nombre;
                        existeContrato.Duracion = contrato.Duracion;
                        existeContrato.EsEliminado = contrato.EsEliminado;

                        db.Contratos.Attach(existeContrato);
                        db.Entry(existeContrato).State = System.Data.Entity.EntityState.Modified;
                    }
                    else
                    {
                        contrato.ClienteId = clienteId;
                        db.Contratos.Add(contrato);
                    }


                    int result = await db.SaveChangesAsync();
                    // On update contrato still carries the matched id, and on insert it holds the
                    // key EF wrote back after saving. The method returns 0 if no row was affected
                    // or an error occurred.
                    valor = result > 0 ? contrato.ContratoId : 0;

                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return valor;
        }

        /// <summary>
        /// Soft-deletes by setting the flag instead of removing the row. If nothing matches,
        /// nothing is tracked, SaveChanges writes no rows, and the method returns 0. An already
        /// deleted contract still matches and is updated again, so the call returns id.
        /// </summary>
        public async Task<int> DeleteAsync(int id, Guid clienteId)
        {
            int valor = 0;
            try
            {
                using (AppContext db = new AppContext())
                {
                    var existeContrato = await (from p in db.Contratos
                                           where p.ContratoId == id
                                           && p.ClienteId == clienteId
                                           select p).FirstOrDefaultAsync();

                    if (existeContrato != null)
                    {
                        existeContrato.EsEliminado = true;
                        db.Contratos.Attach(existeContrato);
                        db.Entry(existeContrato).State = System.Data.Entity.EntityState.Modified;
                    }
                    int result = await db.SaveChangesAsync();
                    valor = result > 0 ? id : 0;

                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return valor;
        }

        public async Task<IEnumerable<Contrato>> GetAllAsync(Guid clienteId)
        {
            // Starting from an empty list means an error returns no contracts rather than null, so
            // callers cannot tell a failure from a client with no contracts.
            IEnumerable<Contrato> qry = new List<Contrato>();
            try
            {
                using (AppContext db = new AppContext())
                {
                    qry = await (from p in db.Contratos
                                 where p.ClienteId == clienteId
                                 && (p.EsEliminado == false || p.EsEliminado == null)
                                 select p).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return qry;
        }

        /// <summary>
        /// Returns null when the contract is missing, soft-deleted, or belongs to another client,
        /// and also when the query throws.
        /// </summary>
        public async Task<Contrato> GetAsync(int id, Guid clienteId)
        {
            try
            {
                using (AppContext db = new AppContext())
                {
                    Contrato qry = await (from p in db.Contratos
                                          where p.ContratoId == id
                                            && p.ClienteId == clienteId
                                            && (p.EsEliminado == false || p.EsEliminado == null)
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
    }
}
