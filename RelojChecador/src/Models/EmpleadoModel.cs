/*
 * Wraps an Empleado entity as a bindable employee model. Each setter stores the value and notifies
 * through ModelBase's RaisePropertyChanged. ToModel and ToModelAsync copy entity fields in, and
 * ToEntity copies them back out. The Display attributes order the editable fields and give their
 * labels for generated forms. NombreCompleto is derived from the three name parts, so it has no
 * backing field.
 */
using RelojChecador.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace RelojChecador.Models
{
    public class EmpleadoModel : ModelBase
    {
        private int _empleadoId;
        private double? _codigo;

        public int EmpleadoId
        {
            get { return _empleadoId; }
            set
            {
                // Returning early on an equal value means re-assigning the same value raises no
                // change notification.
                if (_empleadoId == value) return;
                _empleadoId = value;
                RaisePropertyChanged("EmpleadoId");
            }
        }

        [Display(AutoGenerateField = false, Name = "Codigo de Empleado", Order = 1)]
        public double? Codigo
        {
            get { return _codigo; }
            set
            {
                // Nullable comparison treats two nulls as equal, so setting null over null is
                // ignored.
                if (_codigo == value) return;
                _codigo = value;
                RaisePropertyChanged("Codigo");
            }
        }


        private string _nombre;

        [Required()]
        [Display(AutoGenerateField = true, Name = "Nombre(s)", Order = 2)]
        public string Nombre
        {
            get { return _nombre; }
            set
            {
                if (_nombre == value) return;
                _nombre = value;
                RaisePropertyChanged("Nombre");
                // NombreCompleto has no setter, so each name-part setter raises it as well to keep
                // bound views in step.
                RaisePropertyChanged("NombreCompleto");
            }
        }

        [Display(AutoGenerateField = false)] //ya que este campo a pesar de false, lo genera en automatico
        public string NombreCompleto
        {
            // Trims each part and joins them with single spaces, e.g. " Ana ", "Ruiz", "Paz" gives
            // "Ana Ruiz Paz". It throws if any of the three parts is null, because Trim is called
            // on each.
            get { return this.Nombre.Trim() + " " + this.ApellidoPaterno.Trim() + " " + this.ApellidoMaterno.Trim(); }
        }

        private string _apellidoPaterno;

        [Required(), Display(AutoGenerateField = true, Name = "Apellido Paterno", Order = 3)]
        public string ApellidoPaterno
        {
            get { return _apellidoPaterno; }
            set
            {
                if (_apellidoPaterno == value) return;
                _apellidoPaterno = value;
                RaisePropertyChanged("ApellidoPaterno");
                RaisePropertyChanged("NombreCompleto");
            }
        }

        private string _apellidoMaterno;

        [Required()]
        [Display(AutoGenerateField = true, Name = "Apellido Materno", Order = 4)]
        public string ApellidoMaterno
        {
            get { return _apellidoMaterno; }
            set
            {
                if (_apellidoMaterno == value) return;
                _apellidoMaterno = value;
                RaisePropertyChanged("ApellidoMaterno");
                RaisePropertyChanged("NombreCompleto");
            }
        }



        private bool? _esActivo;

        [Required]
        [Display(AutoGenerateField = true, Name = "¿Se encuentra activo?", Order = 7)]
        public bool? EsActivo
        {
            get { return _esActivo; }
            set
            {
                if (_esActivo == value) return;
                _esActivo = value;
                RaisePropertyChanged("EsActivo");
            }
        }


        /// <summary>
        /// Builds the same copy as ToModel but awaits nothing, so the returned task is already
        /// complete when the method returns.
        /// </summary>
        public static async Task<EmpleadoModel> ToModelAsync(Empleado em)
        {
            return new EmpleadoModel()
            {
                Codigo = em.Codigo,
                EmpleadoId = em.EmpleadoId,
                Nombre = em.Nombre,
                ApellidoPaterno = em.ApellidoPaterno,
                ApellidoMaterno = em.ApellidoMaterno,
                EsActivo = em.EsActivo,
            };
        }

        public static EmpleadoModel ToModel(Empleado em)
        {
            // A null entity yields a null model instead of an exception.
            if (em == null) return null;
            return new EmpleadoModel()
            {
                Codigo = em.Codigo,
                EmpleadoId = em.EmpleadoId,
                Nombre = em.Nombre,
                ApellidoPaterno = em.ApellidoPaterno,
                ApellidoMaterno = em.ApellidoMaterno,
                EsActivo = em.EsActivo,
            };
        }

        /// <summary>
        /// Copies the same six fields back into a new entity; nothing from ModelBase is carried
        /// over.
        /// </summary>
        public Empleado ToEntity()
        {
            return new Empleado()
            {
                Codigo = this.Codigo,
                EmpleadoId = this.EmpleadoId,
                Nombre = this.Nombre,
                ApellidoPaterno = this.ApellidoPaterno,
                ApellidoMaterno = this.ApellidoMaterno,
                EsActivo = this.EsActivo,
            };
        }
    }
}
