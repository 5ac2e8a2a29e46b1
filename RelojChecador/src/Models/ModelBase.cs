using GalaSoft.MvvmLight;

namespace RelojChecador.Models
{
    /// <summary>
    /// Base of the bindable models: the identifier and change notification.
    /// </summary>
    public abstract class ModelBase : ObservableObject
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }
    }
}
