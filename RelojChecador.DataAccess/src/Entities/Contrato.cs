/*
 * Names a contract with an optional Duracion, owned by one customer through ClienteId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class Contrato
    {
        /// <summary>
        /// The database assigns this identity key when the row is inserted.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ContratoId { get; set; }
        public string Nombre { get; set; }
        public int? Duracion { get; set; }
        public bool? EsEliminado { get; set; }
        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
