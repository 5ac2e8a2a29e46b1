/*
 * Maps a job position for Entity Framework with a database-assigned identity key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Job position of a company.
    /// </summary>
    public class Puesto
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PuestoId { get; set; }
        public string Nombre { get; set; }

        /// <summary>
        /// EF puts the original RowVersion in each update's WHERE, so a row changed meanwhile makes
        /// SaveChanges throw.
        /// </summary>
        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }

        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
