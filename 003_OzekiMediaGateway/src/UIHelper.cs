using System.Windows;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// Looks up named elements in a tree that has no generated fields, such as one loaded by XamlReader.
    /// </summary>
    static class UIHelper
    {
        /// <summary>
        /// Gives the element of that name and type below the parent, or null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            FrameworkElement element = parent as FrameworkElement;
            return element == null ? null : element.FindName(childName) as T;
        }
    }
}
