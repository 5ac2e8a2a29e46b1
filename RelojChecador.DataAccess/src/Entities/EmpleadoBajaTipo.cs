using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Reason for an employee's baja; a null ClienteId makes it a default shared by every client.
    /// </summary>
    public class EmpleadoBajaTipo
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoBajaTipoId { get; set; }
        public string Nombre { get; set; }
        public bool? IsDeleted { get; set; }
        public Guid? ClienteId { get; set; }
        public Cliente Cliente { get; set; }
    }
}
