/*
 * Declares how attendance records are saved, deleted and queried for one customer, with both async
 * and blocking saves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.DataAccess.IRepository
{
    public interface IEmpleadoAsistenciaRepository
    {
        Task<int> SaveAsync(EmpleadoAsistencia workItem,Guid clienteId);
        int Save(EmpleadoAsistencia workItem, Guid clienteId);
        /// <summary>
        /// Takes the employee, the branch as both an int and a Guid, the time and a movement type
        /// id, and returns an int.
        /// </summary>
        int RegistrarEntradaSalida(Empleado empleado,int sucursalId,Guid sucursalDbId, DateTime hora, int movimientoTipoId, Guid clienteId);

        Task<int> DeleteAsync(EmpleadoAsistencia emAsis, Guid clienteId);

      
        /// <summary>
        /// Every filter is nullable. noRegistros defaults to 500 and order to 2 when callers omit
        /// them.
        /// </summary>
        Task<List<EmpleadoAsistencia>> GetAllAsync(int? empleadoId, int? puestoId, int? sucursalId, DateTime? fechaInicio, DateTime? fechaFin, Guid clienteId, int noRegistros = 500, int order = 2);
       
    }
}
