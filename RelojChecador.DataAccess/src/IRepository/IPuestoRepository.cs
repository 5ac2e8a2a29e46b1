/*
 * Declares async save, delete, list and single lookup for job positions, each scoped by the
 * customer Guid passed with it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.DataAccess.IRepository
{
    public interface IPuestoRepository
    {
        Task<int> SaveAsync(Puesto puesto, Guid clienteId);
        Task<int> DeleteAsync(int id, Guid clienteId);
        Task<IEnumerable<Puesto>> GetAllAsync(Guid clienteId);
        Task<Puesto> GetAsync(int id, Guid clienteId);
    }
}
