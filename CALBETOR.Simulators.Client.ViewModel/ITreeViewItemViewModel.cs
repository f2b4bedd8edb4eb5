/*
 * Declares the tree node members TreeViewItemViewModel implements: children, lazy-load placeholder
 * check, expansion, selection and parent.
 */
using System.Collections.ObjectModel;

namespace CALBETOR.Simulators.Client.ViewModel
{
    public interface ITreeViewItemViewModel
    {
        ObservableCollection<TreeViewItemViewModel> Children { get; }
        /// <summary>
        /// True while the only child is the placeholder that expanding replaces.
        /// </summary>
        bool HasDummyChild { get; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        TreeViewItemViewModel Parent { get; }
    }
}
