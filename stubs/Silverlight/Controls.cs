// Stand-in of the Silverlight runtime (System.Windows.Controls and the element types the XAML
// names): state only, no layout or drawing. The host presses buttons through Press().
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        /// <summary>
        /// This is a plain flag here, so a disabled parent leaves its children enabled, unlike
        /// Silverlight, where a disabled parent disables its children.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return Enumerable.OfType<FrameworkElement>(new[] { content }); } }
    }

    public class UserControl : Control
    {
        UIElement content;

        public UIElement Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return Enumerable.OfType<FrameworkElement>(new[] { content }); } }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; }

        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return Children.OfType<FrameworkElement>(); } }
    }

    public class Grid : Panel
    {
    }

    public enum ClickMode { Release, Press, Hover }

    public class ButtonBase : ContentControl
    {
        /// <summary>
        /// A button with ClickMode.Hover never raises Click here, since Press only sends a button
        /// down and up; Silverlight clicks it when the pointer moves over it.
        /// </summary>
        public ClickMode ClickMode { get; set; }
        public event RoutedEventHandler Click;

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (ClickMode == ClickMode.Press) OnClick();
        }

        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (ClickMode == ClickMode.Release) OnClick();
        }

        protected virtual void OnClick() { Click?.Invoke(this, new RoutedEventArgs()); }

        /// <summary>A left mouse button press and release, as a person clicks; a disabled button ignores it.</summary>
        internal void Press()
        {
            if (!IsEnabled) return;
            OnMouseLeftButtonDown(new MouseButtonEventArgs());
            OnMouseLeftButtonUp(new MouseButtonEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Slider : Control
    {
    }

    /// <summary>A modal window: while one is open, the host lets only its own buttons be pressed.</summary>
    public class ChildWindow : ContentControl
    {
        internal static readonly List<ChildWindow> OpenWindows = new List<ChildWindow>();

        public object Title { get; set; }
        public bool HasCloseButton { get; set; } = true;

        bool? dialogResult;

        /// <summary>Setting it closes the window.</summary>
        public bool? DialogResult
        {
            get { return dialogResult; }
            set { dialogResult = value; Close(); }
        }

        public void Show()
        {
            OpenWindows.Add(this);
            Console.WriteLine("ChildWindow opened: " + Title);
            RaiseLoaded();
        }

        public void Close()
        {
            if (OpenWindows.Remove(this))
                Console.WriteLine("ChildWindow closed");
        }
    }
}

namespace System.Windows.Input
{
    public sealed class MouseButtonEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Documents
{
    public abstract class Inline : DependencyObject
    {
    }

    public sealed class Run : Inline
    {
        public string Text { get; set; }
    }

    public sealed class LineBreak : Inline
    {
    }
}
