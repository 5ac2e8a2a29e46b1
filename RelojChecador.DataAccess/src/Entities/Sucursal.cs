/*
 * Describes a customer's branch by name and address, with a concurrency token and a nullable
 * deletion flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class Sucursal
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int SucursalId { get; set; }
        public string Nombre { get; set; }
        public string Domicilio { get; set; }

        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }
        /// <summary>
        /// Nullable, so a branch's deletion state can be true, false or unset.
        /// </summary>
        public bool? IsDeleted { get; set; }
        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
