/*
 * A ListView that tries to keep the item at the top of the view in place when its item collection
 * changes. Before the base class handles a change, the first realized item whose container sits at
 * or below the control's top edge is saved as the anchor. After the change, the list scrolls back
 * to that anchor in two dispatcher passes. The ScrollViewer is found each time the template is
 * applied, and anchoring does nothing until it has been found.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tools.CQ.LI.Controls
{
    public class ListViewUltra : ListView
    {
        private ScrollViewer? _scrollViewer;
        private object? _anchorItem;
        /// <summary>
        /// Anchor capture and restore are skipped while this flag is true.
        /// </summary>
        private bool _isInternalChange;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _scrollViewer = FindScrollViewer(this);
        }

        /// <summary>
        /// The anchor must be read before base.OnItemsChanged, because the containers' positions
        /// still reflect the old items at that point.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_isInternalChange)
            {
                CaptureAnchor();
            }
            base.OnItemsChanged(e);
            if (!_isInternalChange)
            {
                RestoreAnchor();
            }
        }

        private void CaptureAnchor()
        {
            if (_scrollViewer == null) return;
            _anchorItem = GetTopVisibleItem();
        }

        private void RestoreAnchor()
        {
            if (_anchorItem == null) return;
            // The outer pass at Render priority calls ScrollIntoView so the anchor's container
            // gets created. The inner pass at Loaded priority runs after layout, so that
            // container's position can be read.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ScrollIntoView(_anchorItem);
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    var container = ItemContainerGenerator.ContainerFromItem(_anchorItem) as ListViewItem;
                    if (container == null) return;
                    // The position is the container's top-left corner relative to this control; a
                    // negative Y means the row starts above the visible top.
                    var pos = container.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                    // Scrolling by items, the offset counts items, so the item's index puts it at the
                    // top edge; scrolling by pixels, adding its offset from the top does.
                    _scrollViewer.ScrollToVerticalOffset(
                        _scrollViewer.CanContentScroll && VirtualizingPanel.GetScrollUnit(this) == ScrollUnit.Item
                            ? Items.IndexOf(_anchorItem)
                            : _scrollViewer.VerticalOffset + pos.Y);
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Items are walked in index order. Items with no realized container, such as rows
        /// virtualized away, are skipped. Example: rows 0–4 at Y &lt; 0 and row 5 at Y = 3 returns
        /// row 5's item. The result is null when no container qualifies.
        /// </summary>
        private object? GetTopVisibleItem()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var container = ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (container == null) continue;
                var pos = container.TransformToAncestor(this).Transform(new System.Windows.Point(0, 0));
                if (pos.Y >= 0) return Items[i];
            }
            return null;
        }

        private ScrollViewer? FindScrollViewer(DependencyObject d)
        {
            // The search is depth-first and checks the node itself first, so the first
            // ScrollViewer in child order wins.
            if (d is ScrollViewer sv) return sv;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                var result = FindScrollViewer(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
