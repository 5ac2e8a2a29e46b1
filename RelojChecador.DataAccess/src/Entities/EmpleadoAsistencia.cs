using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    /// <summary>
    /// One punch (entry or exit) of an employee at a branch; the key is the identity id, the
    /// kiosk's AppId and the client, in that order, as Find is called.
    /// </summary>
    public class EmpleadoAsistencia
    {
        [Column(Order = 0), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoAsistenciaId { get; set; }
        [Column(Order = 1), Key]
        public Guid AppId { get; set; }
        [Column(Order = 2), Key]
        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }

        public int EmpleadoId { get; set; }
        public Empleado Empleado { get; set; }
        public int SucursalId { get; set; }
        public Sucursal Sucursal { get; set; }
        public int EmpleadoMovimientoTipoId { get; set; }
        public EmpleadoMovimientoTipo EmpleadoMovimientoTipo { get; set; }
        public DateTime Hora { get; set; }

        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }
    }
}
