/*
 * Links one employee to an entry and an exit time, optionally at one branch, scoped to a customer.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class EmpleadoHorario
    {
        /// <summary>
        /// Column(Order = 0) puts this identity key first in column order. The database assigns its
        /// value on insert.
        /// </summary>
        [Column(Order = 0), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoHorarioId { get; set; }
        public int EmpleadoId { get; set; }
        public virtual Empleado Empleado { get; set; }
        /// <summary>
        /// Both times are non-nullable, so every row must carry an entry and an exit value.
        /// </summary>
        public DateTime HoraEntrada { get; set; }
        public DateTime HoraSalida { get; set; }
        public int? SucursalId { get; set; }
        public virtual Sucursal Sucursal { get; set; }

        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }

        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
