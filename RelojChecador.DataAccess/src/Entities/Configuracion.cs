/*
 * Holds per-customer attendance settings, optionally tied to one branch through the nullable
 * SucursalId. Every tuning value is nullable, so an unset setting stays null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RelojChecador.DataAccess.Entities
{
    public class Configuracion
    {
        /// <summary>
        /// Identity key: the database assigns it on insert, so a new row leaves it at zero.
        /// </summary>
        [Key,DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ConfiguracionId { get; set; }
        public int? MinutosParaRetardo { get; set; }
        public int? TiempoUltimaEntrada { get; set; }
        public int? FrecuenciaActualizacionSucursales { get; set; }
        public int? HorasDuracionMaximaTurno { get; set; }
        public bool? LoguearConCodigoEan { get; set; }
        
        public int? SucursalId { get; set; }
        public virtual Sucursal Sucursal { get; set; }
        public Guid ClienteId { get; set; }
        public virtual Cliente Cliente { get; set; }
    }
}
