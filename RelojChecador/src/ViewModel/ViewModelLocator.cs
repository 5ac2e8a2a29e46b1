/*
 * Sets MVVM Light's SimpleIoc as the service locator, registers repositories and both view models,
 * and exposes the view models as properties. SimpleIoc hands out one cached instance per type, so
 * every read of RelojChecador returns the same view model.
 */
using RelojChecador.DataAccess.IRepository;
using RelojChecador.DataAccess.Repository;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace RelojChecador.ViewModel
{

    public class ViewModelLocator
    {

        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
             
            SimpleIoc.Default.Register<IEmpleadoRepository, EmpleadoRepository>();
            SimpleIoc.Default.Register<ISucursalRepository, SucursalRepository>();
            // Built through its PreferredConstructor, the parameterless one, which creates its own
            // repositories.
            SimpleIoc.Default.Register<RelojChecadorViewModel>();
            SimpleIoc.Default.Register<StartupViewModel>();
        }

        public RelojChecadorViewModel RelojChecador
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RelojChecadorViewModel>();
            }
        }

        public StartupViewModel Startup
        {
            get
            {
                return ServiceLocator.Current.GetInstance<StartupViewModel>();
            }
        } 

        public static void Cleanup()
        { 
        }
    }
}
