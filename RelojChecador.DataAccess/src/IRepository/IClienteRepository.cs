/*
 * Saves a customer and returns its Guid key, or loads one customer by that key.
 */
using System;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.DataAccess.IRepository
{
    public interface IClienteRepository
    {
        Task<Guid> SaveAsync(Cliente cliente);
        Task<Cliente> GetAsync(Guid clienteId);
    }
}
