/*
 * Holds account details for the running setup: email, customer Guid, optional app id, registration
 * and update dates, a local connection string and an update frequency.
 */
using System;

namespace RelojChecador.DataAccess.Entities
{
    public class _CurrentAccountInfo
    {
        /// <summary>
        /// Key with no DatabaseGenerated attribute, so no identity is declared for it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public int _CurrentAccountInfoId { get; set; }
        public string Email { get; set; }
        public Guid ClienteId { get; set; }
        public Guid? AppId { get; set; }
        public DateTime? RegistrationDate { get; set; }
        public DateTime? LastUpdate { get; set; }
        public string LocalConnectionString { get; set; }
        public int FrencuenciaActualizacion { get; set; }
        
    }
}
