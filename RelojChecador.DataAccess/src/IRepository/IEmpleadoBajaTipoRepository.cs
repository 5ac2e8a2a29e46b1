/*
 * Declares list, save, delete and lookup for employee leave types. All of them are async and
 * scoped by the customer Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.DataAccess.IRepository
{
    public interface IEmpleadoBajaTipoRepository
    {
        Task<IEnumerable<EmpleadoBajaTipo>> GetAllAsync(Guid clienteId);
        Task<int> SaveAsync(EmpleadoBajaTipo tipo, Guid clienteId);
        Task<int> DeleteAsync(int empleadoBajaTipoId, Guid clienteId);
        Task<EmpleadoBajaTipo> GetAsync(int id, Guid clienteId);
    }
}
