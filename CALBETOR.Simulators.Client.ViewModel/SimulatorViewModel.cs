#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows.Input;

using CALBETOR.Simulators.Client.Resources;
using CALBETOR.Simulators.Shared;

using CALBETOR.UtilitiesLibrary.Extensions;

using GalaSoft.MvvmLight.Command;

#endregion

namespace CALBETOR.Simulators.Client.ViewModel
{
    /// <summary>
    /// The view model for the custom simulator editor.
    /// </summary>
    public class SimulatorViewModel : TreeViewItemViewModel
    {
        #region Fields

        // the list of APU Series for the dropdown box
        private static readonly ReadOnlyCollection<string> s_APUSeriesEnumValues;

        // a list of available IP addresses
        private static ReadOnlyCollection<string> s_IPAddressValues;

        // The parent view model, used to add the simulator on submit
        private SimulatorListViewModel m_ParentViewModel;

        // the wrapped shared simulator object
        private readonly Simulator m_SimulatorObject;

        // whether or not it's editable
        private bool m_IsEditable;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="SimulatorViewModel"/> class.
        /// </summary>
        static SimulatorViewModel()
        {
            // Each enum member name becomes one dropdown entry, in declaration order, built once
            // for every instance.
            var list = new List<string>();
            foreach (var item in Enum.GetNames(typeof(APUSeries)))
            {
                list.Add(item);
            }

            s_APUSeriesEnumValues = new ReadOnlyCollection<string>(list);

            // Stays null until UpdateIPAddresses runs, so a binding that reads IPAddressValues
            // before the first connect gets null, not an empty list.
            s_IPAddressValues = null;
        }

        /// <summary>
        /// Initializes a new instance of the SimulatorViewModel class
        /// that doesn't have a parent
        /// </summary>
        /// <param name="simulator">
        /// the simulator object that is wrapped by this view model
        /// </param>
        public SimulatorViewModel(SimulatorListViewModel parentViewModel, Simulator simulator, bool isEditable = false)
            : base(null, false)
        {
            this.m_ParentViewModel = parentViewModel;
            this.m_SimulatorObject = simulator;
            // Goes through the property so the change notification fires, although no view is
            // bound yet at this point.
            this.IsEditable = isEditable;

            #region Command Binding

            // Hyperzones can only be added to an Apu5xxSeries simulator.
            this.AddHyperzoneCommand = new RelayCommand(OnAddHyperzone, () => this.Simulator.Series == APUSeries.Apu5xxSeries);
            // An individual simulator takes channels at its root, while a zonar one takes them
            // only into a selected hyperzone; a null parameter passes on to OnAddChannel as a
            // root-level add.
            this.AddChannelCommand = new RelayCommand<TreeViewItemViewModel>(x => this.OnAddChannel(x as HyperzoneViewModel), x => this.Simulator.Series == APUSeries.Apu3xxSeries || (this.Simulator.Series == APUSeries.Apu5xxSeries && x is HyperzoneViewModel));

            // Disabled with no children or no selection; the item may be a channel nested in a
            // hyperzone, which is removed from that hyperzone.
            this.RemoveZoneCommand = new RelayCommand<TreeViewItemViewModel>(x => this.OnRemoveChild(x), x => this.Children.Count > 0 && x != null);

            this.SubmitCommand = new RelayCommand(this.OnSubmit);

            #endregion

            // Called directly because the base is built without a dummy child, so IsExpanded never
            // triggers a lazy load for this node.
            this.LoadChildren();
        }

        #endregion

        #region Commands
        // adds a new hyperzone for the hyperzonar series of enclosures
        public ICommand AddHyperzoneCommand { get; private set; }

        // add a zone
        public ICommand AddChannelCommand { get; private set; }

        // remove the selected zone
        public ICommand RemoveZoneCommand { get; private set; }

        // submit the simulator
        public ICommand SubmitCommand { get; private set; }

        #endregion Commands

        public ReadOnlyCollection<string> APUSeriesEnumValues
        {
            get
            {
                return SimulatorViewModel.s_APUSeriesEnumValues;
            }
        }

        public ReadOnlyCollection<string> IPAddressValues
        {
            get
            {
                return SimulatorViewModel.s_IPAddressValues;
            }
        }

        /// <summary>
        /// The event that closes the main view window.  Hooked into from the submit button.
        /// </summary>
        public event EventHandler RequestCloseEvent;

        #region Properties

        public bool IsEditable
        {
            get
            {
                return m_IsEditable;
            }
            set
            {
                if (value != m_IsEditable)
                {
                    m_IsEditable = value;
                    RaisePropertyChanged("IsEditable");
                }
            }
        }
        /// <summary>
        /// Gets the name of the simulator.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_SimulatorObject.Name;
            }
        }

        /// <summary>
        /// Gets the simulator.
        /// </summary>
        public Simulator Simulator
        {
            get
            {
                return this.m_SimulatorObject;
            }
        }

        /// <summary>
        /// Gets or sets the Series of the simulator.
        /// </summary>
        public APUSeries Series
        {
            get
            {
                return this.Simulator.Series;
            }

            set
            {
                if (value != this.Simulator.Series)
                {
                    // The series picks whether children are channels or hyperzones, so changing it
                    // with children present would leave a tree of the wrong kind.
                    if (this.Children.Count > 0)
                    {
                        throw new InvalidOperationException(Strings.CantChangeSeriesException);
                    }

                    this.Simulator.Series = value;
                    this.RaisePropertyChanged("Series");
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// The shared list is replaced, not changed in place, so views already bound keep the old
        /// list until they read the property again.
        /// </summary>
        internal static void UpdateIPAddresses(IList<string> ipAddresses)
        {
            s_IPAddressValues = new ReadOnlyCollection<string>(ipAddresses);
        }

        /// <summary>
        /// Loads Children from the list of channels in the simulator.
        /// </summary>
        protected override void LoadChildren()
        {
            // Channels and hyperzones are both loaded if both are present; submit later keeps only
            // the array that matches the series.
            if (this.m_SimulatorObject.Channels != null && this.m_SimulatorObject.Channels.Length > 0)
            {
                foreach (var item in this.m_SimulatorObject.Channels)
                {
                    this.Children.Add(new ChannelViewModel(this, item));
                }
            }

            if (this.m_SimulatorObject.Hyperzones != null && this.m_SimulatorObject.Hyperzones.Length > 0)
            {
                foreach (var item in this.m_SimulatorObject.Hyperzones)
                {
                    this.Children.Add(new HyperzoneViewModel(this, item));
                }
            }
        }

        /// <summary>
        /// Handles adding another channel to the simulator
        /// </summary>
        private void OnAddChannel(HyperzoneViewModel hyperzone)
        {
            // The new Id is the running channel count before the increment, so with 3 channels the
            // new one gets Id 3; ids are never reused after removals.
            var channel = new Channel()
            {
                Id = this.m_SimulatorObject.NumberOfChannels,
                Name = Strings.DefaultChannelName,
                Fault = false,
                Alarm = false
            };

            // it's incremented in both cases of whether or not it's a zone
            this.m_SimulatorObject.NumberOfChannels++;

            // depending on who called it, will add to the hyperzone or the base channel level
            if (hyperzone == null)
            {
                this.Children.Add(new ChannelViewModel(this, channel));
            }
            else
            {
                hyperzone.AddChannel(channel);
            }
        }

        /// <summary>
        /// Only accessible by the add hyperzone command
        /// handles adding another hyperzone to the simulator and expanding it for editing.
        /// </summary>
        private void OnAddHyperzone()
        {
            // The Id is one past the highest Id, so after removing one of three hyperzones the
            // next new one gets Id 3, which no existing hyperzone has.
            var id = this.Children.OfType<HyperzoneViewModel>().Select(x => x.Hyperzone.Id).DefaultIfEmpty(-1).Max() + 1;
            var hyperzone = new Hyperzone()
            {
                Id = id,
                Name = Strings.DefaultHyperzoneName
            };

            var vm = new HyperzoneViewModel(this, hyperzone);
            this.Children.Add(vm);
            vm.IsExpanded = true;
        }

        /// <summary>
        /// Removes the selected child from the SimulatorViewModel
        /// </summary>
        /// <param name="item">the item that was selected to be removed</param>
        private void OnRemoveChild(TreeViewItemViewModel item)
        {
            (item.Parent ?? this).Children.Remove(item);
        }

        /// <summary>
        /// Handles assembling the results of the children and sending them to the server through
        /// the parent view model.
        /// </summary>
        private void OnSubmit()
        {
            // if the platform is a grand (aka Hyperion Individual)
            if (this.Series == APUSeries.Apu3xxSeries)
            {
                // The array is rebuilt from the tree so removed and added channels are reflected;
                // only the channel children are kept, hyperzones loaded beside them are not.
                var channels = this.Children.OfType<ChannelViewModel>().ToList();
                this.m_SimulatorObject.Channels = new Channel[channels.Count];
                this.m_SimulatorObject.NumberOfChannels = this.m_SimulatorObject.Channels.Length;
                for (int idx = 0; idx < this.m_SimulatorObject.Channels.Length; idx++)
                {
                    var child = channels[idx];
                    this.m_SimulatorObject.Channels[idx] = child.Channel;
                }
            }
            // if the platform is a zonar (aka Hyperion Zonar)
            else if (this.Series == APUSeries.Apu5xxSeries)
            {
                // NumberOfChannels is recomputed as the sum of the zone counts; with 2 hyperzones
                // of 3 and 4 channels it becomes 7. Only the hyperzone children are kept.
                var hyperzones = this.Children.OfType<HyperzoneViewModel>().ToList();
                this.m_SimulatorObject.Hyperzones = new Hyperzone[hyperzones.Count];

                this.m_SimulatorObject.NumberOfChannels = 0;
                for (int idx = 0; idx < this.m_SimulatorObject.Hyperzones.Length; idx++)
                {
                    var child = hyperzones[idx];
                    // GetHyperzone rebuilds each hyperzone's Zones array from its children before
                    // that array's length is counted.
                    this.m_SimulatorObject.Hyperzones[idx] = child.GetHyperzone();

                    this.m_SimulatorObject.NumberOfChannels += this.m_SimulatorObject.Hyperzones[idx].Zones.Length;
                }   
            }

            // The parent posts the simulator and refreshes its list before the editor window
            // closes.
            this.m_ParentViewModel.AddSimulator(this.m_SimulatorObject);
            this.RequestCloseEvent.SafeInvoke(this, EventArgs.Empty); // closes the window!
        }

        public override void Update(object obj)
        {
            if (obj is Simulator)
            {
                UpdateSimulator(obj as Simulator);
            }
        }

        /// <summary>
        /// Only runtime state is copied; name, series and channel structure come from the local
        /// object.
        /// </summary>
        public void UpdateSimulator(Simulator value)
        {
            this.m_SimulatorObject.ActiveConnect = value.ActiveConnect;
            this.m_SimulatorObject.IsRunning = value.IsRunning;
            this.m_SimulatorObject.RemoteIP = value.RemoteIP;
            this.m_SimulatorObject.RemotePort = value.RemotePort;
            this.m_SimulatorObject.Tamper = value.Tamper;

            if (this.Simulator.Series == APUSeries.Apu3xxSeries)
            {
                // Children line up with the server's arrays by index, so the server arrays must be
                // at least as long as the local tree.
                for (int idx = 0; idx < this.Children.Count; idx++)
                {
                    this.Children[idx].Update(value.Channels[idx]);
                }
            }
            else if (this.Simulator.Series == APUSeries.Apu5xxSeries)
            {
                for (int idx = 0; idx < this.Children.Count; idx++)
                {
                    this.Children[idx].Update(value.Hyperzones[idx]);
                }
            }

            this.RaisePropertyChanged("Simulator");
        }

        #endregion
    }
}
