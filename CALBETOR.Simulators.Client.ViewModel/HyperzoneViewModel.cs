using System.Linq;
using CALBETOR.Simulators.Shared;

namespace CALBETOR.Simulators.Client.ViewModel
{
    /// <summary>
    /// The view model for an individual hyperzone.
    /// </summary>
    public class HyperzoneViewModel : TreeViewItemViewModel
    {
        #region Data

        private readonly Hyperzone m_Hyperzone;

        #endregion

        #region Constructors
        /// <summary>
        /// Intializes a new instance of the HyperzoneViewModel
        /// </summary>
        public HyperzoneViewModel(SimulatorViewModel parentSimulator, Hyperzone hyperzone) 
            : base(parentSimulator, false)
        {
            this.m_Hyperzone = hyperzone;

            // Called directly because the base is built without a dummy, so expanding never loads
            // these children.
            this.LoadChildren();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Returns the hyperzone attached to this ViewModel.
        /// </summary>
        public Hyperzone Hyperzone
        {
            get { return m_Hyperzone; }
        }
        #endregion
        #region Functions

        /// <summary>
        /// Adds a channel to this hyperzone.  Specifically called in the SimulatorViewModel
        /// when adding a channel.
        /// </summary>
        /// <param name="channel">the channel from the parent view to add</param>
        public void AddChannel(Channel channel)
        {
            this.Children.Add(new ChannelViewModel(this, channel));
        }

        /// <summary>
        /// Retrieves the hyperzone associated with this viewmodel.
        /// </summary>
        public Hyperzone GetHyperzone()
        {
            // Zones is replaced with the current children on each call, so later edits to the tree
            // show up on the next call.
            this.m_Hyperzone.Zones = new Channel[this.Children.Count];
            for (int idx = 0; idx < this.m_Hyperzone.Zones.Length; idx++)
            {
                var child = this.Children[idx] as ChannelViewModel;
                this.m_Hyperzone.Zones[idx] = child.Channel;
            }
            return this.m_Hyperzone;
        }

        protected override void LoadChildren()
        {
            if (this.m_Hyperzone.Zones != null)
            {
                foreach (var zone in this.m_Hyperzone.Zones)
                {
                    this.Children.Add(new ChannelViewModel(this, zone));
                }
            }
        }

        public override void Update(object obj)
        {
            var value = obj as Hyperzone;
            // Updates from a hyperzone with a different Id are ignored; otherwise children are
            // matched to the zones by index, as far as both reach.
            if (value != null && value.Id == this.m_Hyperzone.Id)
            {
                for (int idx = 0; idx < (value.Zones ?? new Channel[0]).Length && idx < this.Children.Count; idx++)
                {
                    this.Children[idx].Update(value.Zones[idx]);
                }

                RaisePropertyChanged("Hyperzone");
            }
        }
        #endregion
    }
}
