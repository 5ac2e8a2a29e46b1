/*
 * Exposes a branch's name and address as bindable properties that notify on change. It builds a
 * model from a Sucursal entity.
 */
using RelojChecador.DataAccess.Entities;

namespace RelojChecador.Models
{
    public class SucursalModel : ModelBase
    {
        private string _nombre;

        public string Nombre
        {
            get { return _nombre; }
            set
            {
                // Skips assignment and notification when the value is unchanged.
                if (_nombre == value) return;
                _nombre = value;
                RaisePropertyChanged("Nombre");
            }
        }

        private string _domicilio;

        public string Domicilio
        {
            get { return _domicilio; }
            set
            {
                if (_domicilio == value) return;
                _domicilio = value;
                RaisePropertyChanged("Domicilio");
            }
        }

        public static SucursalModel ToModel(Sucursal suc)
        {
            // Maps SucursalId onto the inherited Id; suc must not be null.
            return new SucursalModel()
            {
                Id = suc.SucursalId,
                Nombre = suc.Nombre,
                Domicilio = suc.Domicilio
            };
        }
    }
}
