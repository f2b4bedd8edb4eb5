using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight;

namespace CALBETOR.Simulators.Client.ViewModel
{
    /// <summary>
    /// Base class for all TreeViewItem view models
    /// </summary>
    public class TreeViewItemViewModel : ViewModelBase, ITreeViewItemViewModel
    {
        #region Data

        /// <summary>
        /// Static readonly variable used to pad the tree with a dummy item so it's expandable, making it a generic property.
        /// </summary>
        static readonly TreeViewItemViewModel s_DummyChild = new TreeViewItemViewModel();

        /// <summary>
        /// Holds the real children, or only the shared dummy while loading waits to run.
        /// </summary>
        readonly ObservableCollection<TreeViewItemViewModel> m_Children;
        bool m_IsExpanded;
        bool m_IsSelected;
        readonly TreeViewItemViewModel m_Parent; 

        #endregion

        #region Private Constructors
        /// <summary>
        /// This is used to create the DummyChild instance, for lazy loading.
        /// </summary>
        private TreeViewItemViewModel()
        {
        }
        #endregion

        #region Intializing Constructor
        /// <summary>
        /// Protected constructor for TreeViewItem view models
        /// </summary>
        /// <param name="parent">
        /// the parent of the view model
        /// </param>
        /// <param name="lazyLoadChildren">
        /// if true, add a dummy child to the objet so that it can be lazy loaded and expanded within the UI.
        /// </param>
        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            this.m_Parent = parent;
            this.m_Children = new ObservableCollection<TreeViewItemViewModel>();

            // if true, add a dummy child to expand the node
            // if we need to lazy load
            if (lazyLoadChildren)
            {
                // The one shared dummy lets the UI draw an expander before any real children
                // exist.
                m_Children.Add(s_DummyChild);
            }
        }
        #endregion

        #region Virtual Functions
        /// <summary>
        /// Provides TreeViewItem view models the ability to lazy load their children.
        /// </summary>
        protected virtual void LoadChildren() { }

        public virtual void Update(object obj) { }
        #endregion

        #region Properties
        #region Public Properties
        /// <summary>
        /// gets the children of this TreeViewItem view model.
        /// </summary>
        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return m_Children; }
        }


        /// <summary>
        /// Gets whether the children are still only the lazy loading dummy child.
        /// </summary>
        public bool HasDummyChild
        {
            // True only while the shared dummy is the sole child, which is the state the
            // lazy-loading constructor leaves.
            get { return this.Children.Count == 1 && this.Children[0] == s_DummyChild; }
        }


        /// <summary>
        /// gets whether or not the item is expanded.
        /// Will also lazy load the TreeViewItem view model's children and parents.
        /// </summary>
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                if (value != m_IsExpanded)
                {
                    m_IsExpanded = value;
                    this.RaisePropertyChanged("IsExpanded");
                }

                // expand all the way up to top
                if (m_IsExpanded && m_Parent != null)
                    m_Parent.IsExpanded = true;

                // based off of: http://msdn.microsoft.com/en-us/library/ff407126.aspx
                // Lazy load the child items, if necessary.
                if (this.HasDummyChild)
                {
                    // The dummy is removed before loading so LoadChildren adds to an empty list
                    // and this runs at most once.
                    this.Children.Remove(s_DummyChild);
                    this.LoadChildren();
                }
            }
        }


        /// <summary>
        /// Importantly keeps track if the TreeViewItem has been selected.
        /// </summary>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (value != m_IsSelected)
                {
                    m_IsSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }


        /// <summary>
        /// gets the parent view model of the TreeViewItem.
        /// </summary>
        public TreeViewItemViewModel Parent
        {
            get { return m_Parent; }
        }
        #endregion // Public Properties
        #endregion // Properties
    }
}
