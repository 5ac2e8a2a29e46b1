/*
 * Maps a municipality for Entity Framework with a database-assigned identity key; EstadoId, a
 * non-nullable int, makes the link to a state required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Municipality of a state; shared catalogue.
    /// </summary>
    public class Municipio
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int MunicipioId { get; set; }
        public string Nombre { get; set; }
        public int EstadoId { get; set; }
        public Estado Estado { get; set; }
    }
}
