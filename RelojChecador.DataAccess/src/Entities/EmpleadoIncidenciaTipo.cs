/*
 * Maps an incident kind for Entity Framework to a row with a database-assigned identity key and a
 * free-text name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Kind of incident; shared catalogue.
    /// </summary>
    public class EmpleadoIncidenciaTipo
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoIncidenciaTipoId { get; set; }
        public string Nombre { get; set; }
    }
}
