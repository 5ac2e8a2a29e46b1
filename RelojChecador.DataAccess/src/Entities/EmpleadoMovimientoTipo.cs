using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// Kind of punch (see Tipo: entrada, salida, falta); shared catalogue.
    /// </summary>
    public class EmpleadoMovimientoTipo
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoMovimientoTipoId { get; set; }
        public string Nombre { get; set; }
    }
}
