/*
 * Supports drag-and-drop feedback by placing DraggedAdorner visuals on an adorner layer and
 * removing them again. A static list shared by all callers records the elements involved.
 * IsAnyAdornersInLayer only reports whether that list is non-empty, so callers have to call
 * ClearAdornersList when a drag ends. IsMouseOverTarget provides a bounds hit test for drop
 * targets.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Tordadex.MsiEditor.Wpf.Controls;

namespace Tordadex.MsiEditor.Wpf.Helpers
{
    public class DragDropHelper
    {
        private static List<UIElement> listDragItems;

        static DragDropHelper()
        {
            listDragItems = new List<UIElement>();
        }

        #region Methods

        public static Grid GetTopLevelGrid(MouseEventArgs mouseEventArgs)
        {
            var sourceThatIsBeingDragged = mouseEventArgs.Source as DependencyObject;
            // Returns whatever VisualHelper.FindAncestor gives for the event source.
            Grid topLevelGrid = VisualHelper.FindAncestor<Grid>(sourceThatIsBeingDragged);
            return topLevelGrid;
        }

        public static void RemoveAdorner(UIElement adornedElement, Visual elementToGetAdornerLayerFrom)
        {
            if (adornedElement == null)
            {
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(elementToGetAdornerLayerFrom);
            // Only the first adorner on the element is examined, and it is removed only if it is a
            // DraggedAdorner.
            var nextAdorner = layer.GetAdorners(adornedElement);
            if (nextAdorner == null)
            {
                return;
            }

            var draggedAdorner = nextAdorner[0] as DraggedAdorner;
            if (draggedAdorner != null)
            {
                layer.Remove(draggedAdorner);
                // The element is recorded in the list on removal as well, so IsAnyAdornersInLayer
                // still returns true afterwards.
                listDragItems.Add(adornedElement);
            }
        }

        /// <summary>
        /// The new adorner is handed back through draggedAdorner and positioned against
        /// topLevelGrid at mousePosition. Exceptions are caught and ignored, so a failed add ends
        /// without any signal to the caller.
        /// </summary>
        public static void AddAdorner(UIElement elementToAdorn, Visual elementToGetAdornerLayerFrom, Point mousePosition, ref DraggedAdorner draggedAdorner, ref Grid topLevelGrid, System.Type controlType)
        {
            try
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(elementToGetAdornerLayerFrom);
                draggedAdorner = new DraggedAdorner(elementToAdorn, controlType);
                layer.Add(draggedAdorner);
                listDragItems.Add(elementToAdorn);
                draggedAdorner.UpdateAdornerPosition(topLevelGrid, mousePosition);
            }
            catch
            { }
        }

        public static bool IsMouseOverTarget(Visual target, Point point)
        {
            // Descendant bounds are given in the target's own coordinate space, so point must be
            // relative to the target.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            return bounds.Contains(point);
        }

        public static bool IsAnyAdornersInLayer()
        {
            if (listDragItems == null || listDragItems.Count == 0)
            {
                return false;
            }

            return true;
        }

        public static void ClearAdornersList()
        {
            listDragItems.Clear();
        }
        #endregion Methods

        #region Properties

        public static List<UIElement> ListDragItems
        {
            get { return listDragItems; }
            // The getter returns the shared list itself, so callers can change its contents
            // directly.
            private set { listDragItems = value; }
        }
        #endregion Properties
    }
}
