/*
 * Maps a schedule kind for Entity Framework to a row with a database-assigned identity key and a
 * name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Kind of schedule; shared catalogue.
    /// </summary>
    public class HorarioTipo
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int HorarioTipoId { get; set; }
        public string Nombre { get; set; }
    }
}
