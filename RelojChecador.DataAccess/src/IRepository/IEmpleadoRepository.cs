/*
 * Declares employee persistence for one customer: async save, list and lookup, and a delete that
 * takes a leave type and a leave date. It also has blocking lookups by badge code and by user and
 * password.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;
namespace RelojChecador.DataAccess.IRepository
{
    public interface IEmpleadoRepository
    {

        Task<int> SaveAsync(Empleado em, Guid clienteId);
        Task<int> DeleteAsync(int id, int empleadoBajaTipoId, DateTime fechaBaja, Guid clienteId);
        /// <summary>
        /// esActivo defaults to true when omitted. It is nullable, so callers can pass null.
        /// </summary>
        Task<List<Empleado>> GetAllAsync(Guid clienteId, bool? esActivo = true);
        Task<Empleado> GetAsync(int id, Guid clienteId);
        Empleado Get_CodigoGafet(double id, Guid clienteId);
        Empleado Get_ByUserPassword(string usuario, string password, Guid clienteId);
        Task<double> Get_NewCodigoGafetAsync(Guid clienteId);
        Task<List<Empleado>> GetEmpleadoContratos(int dias, Guid clienteId);
    }
}
