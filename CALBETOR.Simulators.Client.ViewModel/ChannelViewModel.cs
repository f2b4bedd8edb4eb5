using CALBETOR.Simulators.Shared;

namespace CALBETOR.Simulators.Client.ViewModel
{
    /// <summary>
    /// The view model for an individual channel, or a zone of a hyperzone.
    /// </summary>
    public class ChannelViewModel : TreeViewItemViewModel
    {
        #region Data

        private readonly Channel m_Channel;

        #endregion

        #region Constructors
        /// <summary>
        /// Intializes a new instance of the ChannelViewModel under a simulator or a hyperzone.
        /// </summary>
        public ChannelViewModel(TreeViewItemViewModel parent, Channel channel)
            : base(parent, false)
        {
            this.m_Channel = channel;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Returns the channel attached to this ViewModel.
        /// </summary>
        public Channel Channel
        {
            get { return m_Channel; }
        }
        #endregion
        #region Functions

        public override void Update(object obj)
        {
            var value = obj as Channel;
            // Only the runtime state of the channel with the same Id is copied.
            if (value != null && value.Id == this.m_Channel.Id)
            {
                this.m_Channel.Alarm = value.Alarm;
                this.m_Channel.Fault = value.Fault;

                RaisePropertyChanged("Channel");
            }
        }
        #endregion
    }
}
