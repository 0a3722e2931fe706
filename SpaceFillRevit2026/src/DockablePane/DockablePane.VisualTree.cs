using System.Windows;
using System.Windows.Media;

namespace SpaceFillRevit2026.DockablePane
{
    public partial class DockablePane
    {
        /// <summary>
        /// The nearest ancestor of type T in the visual tree, or null.
        /// </summary>
        private static T? FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject? parent = VisualTreeHelper.GetParent(child);
            while (parent != null && parent is not T)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The first descendant of type T named childName. An object that is not in the visual
        /// tree, such as a transform named in the item template, is found by its name in the
        /// template's name scope.
        /// </summary>
        private static T? FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild && child is FrameworkElement element && element.Name == childName)
                {
                    return typedChild;
                }
                T? found = FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return (parent as FrameworkElement)?.FindName(childName) as T;
        }
    }
}
