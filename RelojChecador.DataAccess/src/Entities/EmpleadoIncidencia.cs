/*
 * Records one dated incident for an employee, with free-text notes and an optional incident type,
 * scoped to a customer.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class EmpleadoIncidencia
    {

        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoIncidenciaId { get; set; }
        public DateTime Fecha { get; set; }
        public string Observaciones { get; set; }
        public int EmpleadoId { get; set; }
        public virtual Empleado Empleado { get; set; }
        /// <summary>
        /// Nullable, so an incident can exist without a type. EmpleadoIncidenciaTipo is the
        /// matching navigation.
        /// </summary>
        public int? EmpleadoIncidenciaTipoId { get; set; }
        public virtual EmpleadoIncidenciaTipo EmpleadoIncidenciaTipo { get; set; }

        /// <summary>
        /// Optimistic-concurrency token, compared on update and delete like the other RowVersion
        /// columns.
        /// </summary>
        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }

        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
