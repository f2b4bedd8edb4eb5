namespace CALBETOR.Simulators.Client.ViewModel
{
    #region

    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using CALBETOR.Simulators.Server;
    using CALBETOR.Simulators.Shared;
    using CALBETOR.UtilitiesLibrary.Extensions;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    #endregion

    /// <summary>
    /// The View Model for the Main Window.  Contains a list of Simulator View Models, contacts
    /// the simulator proxy, and prepares commands to return those values back to the server.
    /// </summary>
    public class SimulatorListViewModel : ViewModelBase
    {
        #region Private Fields
        // client object proxy, assumes that the default values are correct (that the WCF server is running on the default ports)
        private SimulatorProxy m_SimulatorClient;

        // currently selected simulator
        private SimulatorViewModel m_SimulatorsSelectedItem;

        /// <summary>
        /// Used in the service address when a connect builds the proxy.
        /// </summary>
        private string m_ServerAddress = "localhost";

        private int m_ServerPort = SimulatorConstants.SimulatorServerDefaultPort;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SimulatorListViewModel
        /// </summary>
        public SimulatorListViewModel()
        {
            this.Simulators = new ObservableCollection<SimulatorViewModel>();

            this.CloseCommand = new RelayCommand(this.OnClose);
            this.ConnectCommand = new RelayCommand(this.OnConnect);
            this.RefreshCommand = new RelayCommand(this.OnRefresh);
            this.RemoveCommand = new RelayCommand(this.OnRemove);
            this.UpdateCommand = new RelayCommand(this.OnUpdate);
        }
        #endregion

        #region Events

        /// <summary>
        /// The event that closes the main view window.  Hooked into from the button click.
        /// </summary>
        public event EventHandler RequestCloseEvent;

        /// <summary>
        /// The event that signals to a user that an internet connection was not able to be made
        /// with the server.  Hooked into from the button click.
        /// </summary>
        public event EventHandler ConnectionToServerFailedEvent;

        /// <summary>
        /// The event that signals to a user that an internet connection was able to be made
        /// with the server.  Hooked into from the button click.
        /// </summary>
        public event EventHandler ConnectionToServerSucceededEvent;
        #endregion

        #region Commands
        /// <summary>
        /// Gets the refresh command that provides a manual refresh for the treeview.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Gets the remove command that removes one simulator at a time.
        /// </summary>
        public ICommand RemoveCommand { get; private set; } // removes a single selected item from the UI and sends the behavior to the server

        /// <summary>
        /// Gets the update command that updates one simulator at a time.
        /// </summary>
        public ICommand UpdateCommand { get; private set; } // updates a selected enclosure on the UI and sends the behavior to the to the server

        /// <summary>
        /// Gets the connect command that connects the client to the server.
        /// </summary>
        public ICommand ConnectCommand { get; private set; }

        /// <summary>
        /// Gets the close command that closes the dialog for the main view model.
        /// </summary>
        public ICommand CloseCommand { get; private set; }
        #endregion
    
        #region Properties
        /// <summary>
        /// Gets the simulators.
        /// </summary>
        public ObservableCollection<SimulatorViewModel> Simulators { get; private set; }

        /// <summary>
        /// Gets or sets the selected item in the treeview.
        /// </summary>
        public SimulatorViewModel SimulatorsSelectedItem
        {
            get
            {
                return m_SimulatorsSelectedItem;
            }

            set
            {
                if (value != m_SimulatorsSelectedItem)
                {
                    m_SimulatorsSelectedItem = value;
                    RaisePropertyChanged("SimulatorsSelectedItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the IP Address of the remote server for the simulator list.
        /// </summary>
        public string ServerAddress
        {
            get
            {
                return m_ServerAddress;
            }

            set
            {
                if (m_ServerAddress != value)
                {
                    m_ServerAddress = value;
                    // The next connect builds a proxy to the new address.
                    m_SimulatorClient = null;
                    RaisePropertyChanged("ServerAddress");
                }
            }
        }

        /// <summary>
        /// Gets or sets the port of the remote server for the simulator list.
        /// </summary>
        public int ServerPort
        {
            get
            {
                return m_ServerPort;
            }

            set
            {
                if (m_ServerPort != value)
                {
                    m_ServerPort = value;
                    m_SimulatorClient = null;
                    RaisePropertyChanged("ServerPort");
                }
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Adds a new simulator to the address and refreshs the treeview if successful.
        /// </summary>
        /// <param name="newSimulator">Simulator to add</param>
        public void AddSimulator(Simulator newSimulator)
        {
            if (m_SimulatorClient.PostNewSimulator(newSimulator))
            {
                this.OnRefresh();
                GetIPAddresses();
            }
        }

        public void GetIPAddresses()
        {
            SimulatorViewModel.UpdateIPAddresses(
                m_SimulatorClient.GetAllIps()
                                   .Where(x => !x.Used)
                                   .Select(x => x.Address).ToList());
        }

        /// <summary>
        /// Handles the managment of the close command.
        /// </summary>
        private void OnClose()
        {
            this.RequestCloseEvent.SafeInvoke(this, null);
        }

        /// <summary>
        /// Attempt to connect to the server. 
        /// Hooked into by the Connect Command.
        /// </summary>
        private void OnConnect()
        {
            // only retrieve the simulators and their behavior if a connection is successfully made.
            try
            {
                if (m_SimulatorClient == null)
                {
                    // The proxy is built again after the address or port changed.
                    this.m_SimulatorClient = new SimulatorProxy(new Uri("http://" + m_ServerAddress + ":" + m_ServerPort.ToString() + "/"));
                }

                // This is the first call to the server, so an unreachable server shows up here and
                // is caught as an AggregateException.
                this.GetIPAddresses();

                this.ConnectionToServerSucceededEvent.SafeInvoke(this, null);
                // The refresh runs on a worker task, so its failures surface there and not in this
                // catch block.
                this.OnRefresh(); // only used with the connect button
            }
            catch (AggregateException)
            {
                this.ConnectionToServerFailedEvent.SafeInvoke(this, null);
            }
            catch (UriFormatException)
            {
                // An address that makes no URI fails the connect as an unreachable server does.
                this.ConnectionToServerFailedEvent.SafeInvoke(this, null);
            }
        }

        /// <summary>
        /// Recreate the simulator list by asking the server for another refresh.
        /// </summary>
        private void OnRefresh()
        {
            // It runs off the UI thread; WPFClear and WPFAdd change the collection on the WPF
            // thread. A failed refresh is told as a failed connection.
            Task.Factory.StartNew(() =>
            {
                var tempList = m_SimulatorClient.GetAllSimulators();

                // Overlapping refreshes clear and fill the list one after the other.
                lock (this.Simulators)
                {
                    // because you can't do wpf thread re-parenting, clear on the wpf thread
                    this.Simulators.WPFClear<SimulatorViewModel>();

                    // similarly, the add always has to happen in the base WPF thread by being contained within its own task and added within
                    // that task
                    tempList.ForEach(x =>
                    {
                        // Each view model is built on the worker thread and only the add to the
                        // collection is dispatched.
                        this.Simulators.WPFAdd(new SimulatorViewModel(this, x));
                    });
                }
            }).ContinueWith(t => this.ConnectionToServerFailedEvent.SafeInvoke(this, null), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Removes a simulator from the list at the server and updates the client.
        /// </summary>
        private void OnRemove()
        {
            // prevent null pointer exceptions
            var selected = this.m_SimulatorsSelectedItem;
            if (selected != null)
            {
                Task.Factory.StartNew(() =>
                {
                    // The selected item is taken when the command fires, so a change of selection
                    // before the task runs does not change which simulator is deleted.
                    if (m_SimulatorClient.DeleteSimulator(selected.Simulator))
                    {
                        // it's more convenient to regenerate the tree instead of removing just the one item
                        // with all of the linking that needs to happen within the viewmodel
                        this.OnRefresh();
                    }
                });
            }
        }

        /// <summary>
        /// Updates a simulator on the list and informs the server.
        /// </summary>
        private void OnUpdate()
        {
            var selected = this.m_SimulatorsSelectedItem;
            if (selected == null)
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                if (m_SimulatorClient.PutSimulator(selected.Simulator))
                {
                    // The simulator is fetched again after a successful put, so the tree shows the
                    // state the server now holds.
                    selected.Update(m_SimulatorClient.GetSimulatorById(selected.Simulator.Id));
                }
            });
        }
        #endregion
    }
}
