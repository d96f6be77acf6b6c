/*
 * Wraps one lazily created Unity container as a process-wide service locator and exposes that
 * container, so callers can also resolve by name.
 */
using Unity;
using Unity.ServiceLocation;

namespace ZipItVM.Implementation
{
    public class ServiceLocator : UnityServiceLocator
	{
        #region Singleton

        private readonly UnityContainer _container;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get a locator.
        /// </summary>
        private ServiceLocator(UnityContainer container)
            : base(container)
        {
            this._container = container;
        }

        private static ServiceLocator _instance;
		
		public static ServiceLocator Instance
        {
            get
            {
                // The container and the locator are created together on the first access. Later
                // calls return the same instance.
                if (_instance == null)
                {
                    UnityContainer container = new UnityContainer();
                    _instance = new ServiceLocator(container);
                }

                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Exposed so callers can call Resolve with a name, for example to get the IModalDialog
        /// view registered as MessageBox.
        /// </summary>
        public UnityContainer Container
        {
            get
            {
                return this._container;
            }
        }
	}
}
