/*
 * Holds one attendance movement: the time, the branch and employee ids, and the movement type id.
 * Each property raises a change notification only when its value actually changes. ToModel and
 * ToEntity copy these values between the model and the data-access EmpleadoAsistencia entity, so a
 * record can be bound in the UI and later saved. Neither conversion sets the Sucursal or Empleado
 * object properties, so they stay null unless a caller assigns them.
 */
using System;

namespace RelojChecador.Models
{
    public class EmpleadoAsistenciaModel : ModelBase
    {
        private DateTime _hora;
        private SucursalModel _sucursal;
        private int _sucursalId;
        private EmpleadoModel _empleado;
        private int _empleadoId;
        private int _tipoMovimientoId;

        public EmpleadoAsistenciaModel() { }
        /// <summary>
        /// sucursalId is nullable but is read with .Value, so passing null throws
        /// InvalidOperationException after Id and Hora have already been set.
        /// </summary>
        public EmpleadoAsistenciaModel(int id, DateTime hora, int? sucursalId, int empleadoId, int tipoMovimientoId)
        {
            this.Id = id;
            this.Hora = hora;
            this.SucursalId = sucursalId.Value;
            this.EmpleadoId = empleadoId;
            this.TipoMovimientoId = tipoMovimientoId;
        }
        public DateTime Hora
        {
            get
            {
                return _hora;
            }

            set
            {
                // An equal value returns early, so bindings are not refreshed for an assignment
                // that changes nothing; every setter below follows the same pattern.
                if (_hora == value)
                {
                    return;
                }

                _hora = value;
                RaisePropertyChanged(nameof(Hora));
            }
        }

        /// <summary>
        /// This navigation object is kept apart from SucursalId; setting one does not update the
        /// other.
        /// </summary>
        public SucursalModel Sucursal
        {
            get
            {
                return _sucursal;
            }

            set
            {
                if (_sucursal == value)
                {
                    return;
                }

                _sucursal = value;
                RaisePropertyChanged(nameof(Sucursal));
            }
        }

        public int SucursalId
        {
            get
            {
                return _sucursalId;
            }

            set
            {
                if (_sucursalId == value)
                {
                    return;
                }

                _sucursalId = value;
                RaisePropertyChanged(nameof(SucursalId));
            }
        }

        public EmpleadoModel Empleado
        {
            get
            {
                return _empleado;
            }

            set
            {
                if (_empleado == value)
                {
                    return;
                }

                _empleado = value;
                RaisePropertyChanged(nameof(Empleado));
            }
        }

        public int EmpleadoId
        {
            get
            {
                return _empleadoId;
            }

            set
            {
                if (_empleadoId == value)
                {
                    return;
                }

                _empleadoId = value;
                RaisePropertyChanged(nameof(EmpleadoId));
            }
        }

        public int TipoMovimientoId
        {
            get
            {
                return _tipoMovimientoId;
            }
            set
            {
                if (_tipoMovimientoId == value)
                {
                    return;
                }

                _tipoMovimientoId = value;
                RaisePropertyChanged(nameof(TipoMovimientoId));
            }
        }
        /// <summary>
        /// The field names differ between entity and model: EmpleadoAsistenciaId becomes Id and
        /// EmpleadoMovimientoTipoId becomes TipoMovimientoId.
        /// </summary>
        public static EmpleadoAsistenciaModel ToModel(RelojChecador.DataAccess.Entities.EmpleadoAsistencia emAsis)
        {
            return new EmpleadoAsistenciaModel()
            {
                Id = emAsis.EmpleadoAsistenciaId,
                Hora = emAsis.Hora,
                SucursalId = emAsis.SucursalId,
                EmpleadoId = emAsis.EmpleadoId,
                TipoMovimientoId = emAsis.EmpleadoMovimientoTipoId
            };
        }

        /// <summary>
        /// This is the inverse of ToModel and maps the same five values back; only the branch and
        /// employee ids are copied, never the Sucursal or Empleado objects.
        /// </summary>
        public RelojChecador.DataAccess.Entities.EmpleadoAsistencia ToEntity()
        {
            return new RelojChecador.DataAccess.Entities.EmpleadoAsistencia()
            {
                EmpleadoAsistenciaId = this.Id,
                Hora = this.Hora,
                SucursalId = this.SucursalId,
                EmpleadoId = this.EmpleadoId,
                EmpleadoMovimientoTipoId = this.TipoMovimientoId
            };
        }
    }
}
