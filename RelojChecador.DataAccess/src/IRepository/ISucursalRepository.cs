/*
 * Declares save, delete and lookups for branches. Delete takes the whole entity, and the list and
 * single lookup come in both async and blocking forms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.DataAccess.IRepository
{
    public interface ISucursalRepository
    {
        Task<int> SaveAsync(Sucursal workItem,Guid clienteId);
        Task<int> DeleteAsync(Sucursal workItem, Guid clienteId);
        
        Task<IEnumerable<Sucursal>> GetAllAsync(Guid clienteId);
        IEnumerable<Sucursal> GetAll(Guid clienteId);
        Task<Sucursal> GetAsync(int id, Guid clienteId);
        Sucursal Get(int id, Guid clienteId);
    }
}
