using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// How a schedule repeats; shared catalogue.
    /// </summary>
    public class TipoRepeticion
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int TipoRepeticionId { get; set; }
        public string Nombre { get; set; }
    }
}
