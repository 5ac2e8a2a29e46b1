/*
 * Describes a customer account whose Guid key is the ClienteId that most entities and repository
 * methods here carry to tie rows to one customer. All value-type fields except the key are
 * nullable, so an unset value stays null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RelojChecador.DataAccess.Entities
{
    public class Cliente
    {
        /// <summary>
        /// Primary key with no DatabaseGenerated attribute, unlike the identity int keys on most
        /// other entities.
        /// </summary>
        [Key]
        public Guid ClienteId { get; set; }
        public string Nombre { get; set; }
        public string Apellidos { get; set; }
        public string Empresa { get; set; }
        public string Email { get; set; }
        public bool? Newsletter { get; set; }
        public bool? EsActivo { get; set; }
        public string Telefono { get; set; }
        public string Telefono1 { get; set; }
        public string NoRegistroFiscal { get; set; }
        public int? NoEmpleadoContratados { get; set; }
        public DateTime? FechaContratacion { get; set; }
        public int? NoMesesContratados { get; set; }
        public int? NoEmpleadoDisponibles { get; set; }

        
        
        public int? NoMovimientosContratados { get; set; }
        public int? NoMovimientosDisponibles { get; set; }
        public bool? IsTrail { get; set; }
    }
}
