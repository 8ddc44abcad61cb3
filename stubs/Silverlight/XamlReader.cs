// Stand-in of the Silverlight runtime (System.Windows.Markup): the one XAML reader behind
// Application.LoadComponent and XamlReader.Load. It creates the elements, sets the properties that
// exist (others, such as Margin or Grid.Row, are skipped), wires events to the component's
// handlers, registers names and resolves {Binding Path} against the inherited DataContext.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static object Load(string xaml)
        {
            return Load(xaml, null);
        }

        /// <summary>Reads the XAML into the component (the root element's instance), or into new elements when it is null.</summary>
        internal static object Load(string xaml, object component)
        {
            Dictionary<string, object> names = new Dictionary<string, object>();
            object root = Create(XElement.Parse(xaml), component, component, names);
            if (root is FrameworkElement element)
                element.Names = names;
            return root;
        }

        static object Create(XElement xml, object instance, object component, Dictionary<string, object> names)
        {
            object item = instance;
            if (item == null)
            {
                Type type = Resolve(xml.Name, component);
                // An element whose type is not found gives null, and Add then drops it with its
                // whole subtree. Silverlight's XAML parser throws a XamlParseException for an
                // unknown element.
                if (type == null) return null;
                item = Activator.CreateInstance(type);
            }
            Type itemType = item.GetType();
            foreach (XAttribute attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (name == "Name" && (attribute.Name.Namespace == X || attribute.Name.Namespace == XNamespace.None))
                {
                    names[attribute.Value] = item;
                    if (item is FrameworkElement named) named.Name = attribute.Value;
                    continue;
                }
                if (attribute.Name.Namespace != XNamespace.None) continue;
                EventInfo handlerEvent = itemType.GetEvent(name);
                PropertyInfo property = itemType.GetProperty(name);
                if (handlerEvent != null && component != null)
                    handlerEvent.AddEventHandler(item, Delegate.CreateDelegate(handlerEvent.EventHandlerType, component, attribute.Value));
                else if (property != null && property.CanWrite && attribute.Value.StartsWith("{Binding", StringComparison.Ordinal))
                    ((FrameworkElement)item).Bindings.Add(new XamlBinding((FrameworkElement)item, property, attribute.Value.Substring(8).Trim(' ', '}').Replace("Path=", "")));
                else if (property != null && property.CanWrite)
                    property.SetValue(item, Convert(attribute.Value, property.PropertyType));
            }
            // Child elements with a dot in their name, such as Grid.RowDefinitions, are skipped
            // here. Silverlight applies such property elements to the parent.
            foreach (XElement child in xml.Elements().Where(e => !e.Name.LocalName.Contains(".")))
                Add(item, Create(child, null, component, names));
            return item;
        }

        static void Add(object parent, object child)
        {
            if (child == null) return;
            if (parent is Panel panel)
                panel.Children.Add((UIElement)child);
            else if (parent is TextBlock text)
                text.Text += child is Run run ? run.Text : "\n";
            else if (parent is ContentControl content)
                content.Content = child;
            else if (parent is UserControl user)
                user.Content = (UIElement)child;
        }

        /// <summary>Element names of the default namespace are this runtime's types; clr-namespace ones are the app's.</summary>
        static Type Resolve(XName name, object component)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string fullName = ns.Substring(14).Split(';')[0] + "." + name.LocalName;
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            }
            return typeof(XamlReader).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == name.LocalName);
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.Parse(type, value.ToString());
            if (type == typeof(string)) return value.ToString();
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A {Binding Path} on an element's property, following the inherited DataContext's PropertyChanged.</summary>
    internal sealed class XamlBinding
    {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly string path;
        object source;

        internal XamlBinding(FrameworkElement target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = path;
        }

        internal void Refresh()
        {
            object context = target.DataContext;
            if (context != source)
            {
                if (source is INotifyPropertyChanged old) old.PropertyChanged -= Changed;
                source = context;
                if (source is INotifyPropertyChanged current) current.PropertyChanged += Changed;
            }
            Update();
        }

        void Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path) Update();
        }

        void Update()
        {
            // The path is looked up as a single property name, so a dotted path such as A.B finds
            // nothing and leaves the target unchanged. Silverlight follows each step of the path.
            PropertyInfo sourceProperty = source?.GetType().GetProperty(path);
            if (sourceProperty != null)
                property.SetValue(target, XamlReader.Convert(sourceProperty.GetValue(source, null), property.PropertyType));
        }
    }
}
