/*
 * Defines a named schedule for a customer, with a type, a repetition kind, an optional validity
 * window and a flexible flag. Its per-day times live in HorarioDetalle rows that point back
 * through HorarioId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class Horario
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int HorarioId { get; set; }
        public string Nombre { get; set; }
        public string Notas { get; set; }
        public bool? EsActivo { get; set; }
        public bool? EsHorarioFlexible { get; set; }
        public int? HorarioTipoId { get; set; }
        public HorarioTipo HorarioTipo { get; set; }
        /// <summary>
        /// Either end of the validity window may be null. The entity checks no ordering between
        /// start and end.
        /// </summary>
        public DateTime? FechaVigenciaInicio { get; set; }
        public DateTime? FechaVigenciaFin { get; set; }
        public int? TipoRepeticionId { get; set; }
        public TipoRepeticion TipoRepeticion { get; set; }
        
        /// <summary>
        /// Optimistic-concurrency token, compared on update and delete.
        /// </summary>
        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }

        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
