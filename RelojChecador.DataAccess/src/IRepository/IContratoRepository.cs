/*
 * Declares async save, delete, list and single lookup for contracts, each taking the customer Guid
 * alongside any id. Save and delete return an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.DataAccess.IRepository
{
    public interface IContratoRepository
    {
        Task<int> SaveAsync(Contrato contrato, Guid clienteId);
        Task<int> DeleteAsync(int id, Guid clienteId);
        Task<IEnumerable<Contrato>> GetAllAsync(Guid clienteId);
        Task<Contrato> GetAsync(int id, Guid clienteId);
    }
}
