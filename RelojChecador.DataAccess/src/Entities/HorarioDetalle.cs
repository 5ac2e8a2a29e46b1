/*
 * Holds one day's start and end time for a schedule, linked to its Horario by a nullable
 * HorarioId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class HorarioDetalle
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int HorarioDetalleId { get; set; }
        
        public int? HorarioId { get; set; }
	    public Horario Horario { get; set; }

        /// <summary>
        /// Picks the day within the schedule. The entity sets no range on it, and the day, start
        /// and end may each be null.
        /// </summary>
        public int? NumeroDia { get; set; }
        public DateTime? HoraInicio { get; set; }
        public DateTime? HoraFin { get; set; }

        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }

        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
