/*
 * Models an employee record for one customer, covering badge and key codes, login credentials,
 * personal and fiscal identifiers, three slots of hire and leave dates, a checklist of delivered
 * documents, an address and up to five fingerprint templates. Foreign-key ints sit beside their
 * navigation properties. Explicit ForeignKey attributes pin each navigation to its column, which
 * matters because two navigations point to Municipio.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace RelojChecador.DataAccess.Entities
{
    public class Empleado
    {
        /// <summary>
        /// Identity key assigned by the database on insert.
        /// </summary>
        [Key,DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EmpleadoId { get; set; }
        /// <summary>
        /// Double-typed, like the id taken by IEmpleadoRepository.Get_CodigoGafet and the value
        /// returned by Get_NewCodigoGafetAsync.
        /// </summary>
        public double? Codigo { get; set; }
        public double? Clave { get; set; }
        public string Nombre { get; set; }
        public string ApellidoPaterno { get; set; }
        public string ApellidoMaterno { get; set; }
        /// <summary>
        /// IEmpleadoRepository.Get_ByUserPassword looks an employee up by this user name and a
        /// password within one customer.
        /// </summary>
        public string Usuario { get; set; }//Credenciales de Acceso
        public string Contrasenia { get; set; }//Credenciales de Acceso
        public DateTime? FechaNacimiento { get; set; }
        public int? DuracionContrato { get; set; }
        public int? ContratoId { get; set; }
        /// <summary>
        /// Three slots each for hire date, leave date and leave reason, suffixed none, 1 and 2. The
        /// entity itself enforces no order among them.
        /// </summary>
        public DateTime? FechaUltimaAlta { get; set; }
        public DateTime? FechaUltimaAlta1 { get; set; }
        public DateTime? FechaUltimaAlta2 { get; set; }
        public DateTime? FechaUltimaBaja { get; set; }
        public DateTime? FechaUltimaBaja1 { get; set; }
        public DateTime? FechaUltimaBaja2 { get; set; }
        public string MotivoUltimaBaja { get; set; }
        public string MotivoUltimaBaja1 { get; set; }
        public string MotivoUltimaBaja2 { get; set; }
        /// <summary>
        /// Stored as strings, which keeps letters and leading zeros in these account and identity
        /// numbers.
        /// </summary>
        public string NoCuenta { get; set; }
        public string ClabeInterbancaria { get; set; }
        public string CURP { get; set; }
        public string RFC { get; set; }
        public string IMSS { get; set; }
        public string Celular { get; set; }
        public string Telefono { get; set; }
        public string Telefono1 { get; set; }
        public bool? EsActivo { get; set; }

        
        public int? PuestoId { get; set; }
        public int? LugarNacimientoId { get; set; }
        public int? EstadoNacimientoId { get; set; }
        /// <summary>
        /// Nullable flags, so each checklist item can be yes, no or not recorded.
        /// </summary>
        public bool? EsMasculino { get; set; }
        public bool? EsSindicalizado { get; set; }
        public bool? EsTrabajadorPermanente { get; set; }
        public bool? PresentoSolicitud { get; set; }
        public bool? HojaIMSS { get; set; }
        public bool? ActaNacimiento { get; set; }
        public bool? INE { get; set; }
        public bool? ComprobanteDomicilio { get; set; }
        public bool? EntregoCURP { get; set; }
        public bool? CartaRecomendacion { get; set; }
        public bool? FirmoReglamento { get; set; }
        public bool? CartaMenores { get; set; }
        public string Domicilio { get; set; }
        public string Colonia { get; set; }
        public string CodigoPostal { get; set; }
        public int? MunicipioId { get; set; }
        public int? EstadoCivilId { get; set; }
        public string Email { get; set; }

        
        public int? GrupoId { get; set; }

        public Puesto Puesto { get; set; }
        public DateTime? FechaAltaExpediente { get; set; }
        public DateTime? FechaUltimaModificacion { get; set; }
        /// <summary>
        /// ConcurrencyCheck makes this byte array an optimistic-concurrency token. Updates and
        /// deletes compare it with the stored value, and a mismatch means another writer changed
        /// the row first.
        /// </summary>
        [ConcurrencyCheck]
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Binds this Municipio navigation to LugarNacimientoId, keeping it apart from the
        /// Municipio navigation below.
        /// </summary>
        [ForeignKey("LugarNacimientoId")]
        public Municipio LugarNacimiento { get; set; }
        [ForeignKey("EstadoNacimientoId")]
        public Estado EstadoNacimiento { get; set; }
        
        [ForeignKey("MunicipioId")]
        public Municipio Municipio { get; set; }
        
        public Contrato Contrato { get; set; }
        public Grupo Grupo { get; set; }
        /// <summary>
        /// Ties the employee to one customer. The repository methods take a clienteId alongside
        /// each employee id.
        /// </summary>
        public Guid ClienteId { get; set; }
        public Cliente Cliente { get; set; }

        /// <summary>
        /// One-to-many link to this employee's attendance records.
        /// </summary>
        public ICollection<EmpleadoAsistencia> Asistencias { get; set; }

        /// <summary>
        /// Fingerprint templates, each stored as a varbinary column.
        /// </summary>
        public byte[] HuellaDigital1 { get; set; }
        /// <summary>
        /// Slots 2 to 5 are stored like the first. Unset slots are null.
        /// </summary>
        public byte[] HuellaDigital2 { get; set; }
        public byte[] HuellaDigital3 { get; set; }
        public byte[] HuellaDigital4 { get; set; }
        public byte[] HuellaDigital5 { get; set; }
    }
}
