#region

using GalaSoft.MvvmLight.Ioc;

using CommonServiceLocator;

#endregion

namespace CALBETOR.Simulators.Client.ViewModel
{
    /// <summary>
    /// This is basically a global variable accessed in App.XAML to set the Main datatype.
    /// It's accessed using the DataContext.
    /// </summary>
    public class ViewModelLocator
    {
        #region Constructor
        /// <summary>
        /// Constructor, all classes that need to be intialized should be done so here.
        /// </summary>
        public ViewModelLocator()
        {
            // Must run before Main is read, because Main resolves through ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // SimpleIoc hands back the same MainViewModel instance on every Main read.
            SimpleIoc.Default.Register<MainViewModel>();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the main view model instance from the service locator.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        #endregion

        /// <summary>
        /// Cleans up the view models.
        /// </summary>
        public static void Cleanup()
        {
        }

    }
}
