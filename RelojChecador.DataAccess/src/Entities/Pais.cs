/*
 * Maps a country for Entity Framework to a row with a database-assigned identity key and a name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Country; shared catalogue.
    /// </summary>
    public class Pais
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int PaisId { get; set; }
        public string Nombre { get; set; }
    }
}
