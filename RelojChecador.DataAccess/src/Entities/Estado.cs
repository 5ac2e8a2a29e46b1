/*
 * Maps a state for Entity Framework with a database-assigned identity key; PaisId, a non-nullable
 * int, makes the link to a country required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// State of a country; shared catalogue.
    /// </summary>
    public class Estado
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EstadoId { get; set; }
        public string Nombre { get; set; }
        public int PaisId { get; set; }
        public Pais Pais { get; set; }
    }
}
