// Stand-in for the Silverlight runtime (not Silverlight itself): the XAML reader behind
// XamlReader.Load and Application.LoadComponent. See README.md.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static object Load(string xaml)
        {
            return Build(XElement.Parse(xaml), null, new List<object>());
        }

        /// <summary>
        /// Fills the component from the XAML embedded under "/Assembly;component/path.xaml".
        /// </summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = Assembly.Load(parts[0]);
            var resource = assembly.GetManifestResourceNames().First(name => name.Replace('\\', '/') == parts[1]);
            using (var stream = assembly.GetManifestResourceStream(resource))
                Apply(component, XElement.Load(stream), component, new List<object>());
        }

        private static object Build(XElement element, object component, List<object> ancestors)
        {
            var type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
            {
                var content = element.Elements().First();
                return new DataTemplate { Build = () => (DependencyObject)Build(content, component, ancestors) };
            }

            var instance = Activator.CreateInstance(type);
            Apply(instance, element, component, ancestors);
            return instance;
        }

        /// <summary>
        /// Sets the element's attributes and property elements on the target and adds its content.
        /// Event attributes are wired to the component's (the code-behind's) methods.
        /// </summary>
        private static void Apply(object target, XElement element, object component, List<object> ancestors)
        {
            ancestors = new List<object>(ancestors) { target };

            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class" || attribute.Name == X + "Key")
                    continue;
                SetMember(target, attribute.Name == X + "Name" ? "Name" : attribute.Name.LocalName, attribute.Value, component, ancestors);
            }

            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    var content = Build(child, component, ancestors);
                    // Child content goes to Children for a panel and otherwise to a property named
                    // Content, and text between tags is ignored; Silverlight picks the target from
                    // the type's ContentPropertyAttribute and would set, for example, a
                    // TextBlock's text from it.
                    if (target is Panel)
                        ((Panel)target).Children.Add((UIElement)content);
                    else
                        target.GetType().GetProperty("Content").SetValue(target, content, null);
                    continue;
                }

                var property = target.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                var dictionary = property.GetValue(target, null) as IDictionary;
                if (dictionary == null)
                    property.SetValue(target, Build(child.Elements().Single(), component, ancestors), null);
                else
                    foreach (var item in child.Elements())
                        dictionary[(string)item.Attribute(X + "Key")] = Build(item, component, ancestors);
            }
        }

        private static void SetMember(object target, string name, string text, object component, List<object> ancestors)
        {
            var type = target.GetType();
            var eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, text));
                return;
            }

            object value = text;
            if (text.StartsWith("{"))
            {
                value = ParseMarkup(text, ancestors);
                var binding = value as Binding;
                if (binding != null)
                {
                    var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    ((FrameworkElement)target).SetBinding((DependencyProperty)field.GetValue(null), binding);
                    return;
                }
            }

            var property = type.GetProperty(name);
            // Attribute text goes through ChangeType only, so types that Silverlight builds from
            // text with type converters, such as a Brush from Foreground="Red", are not converted
            // here.
            property.SetValue(target, BindingExpression.ChangeType(value, property.PropertyType), null);
        }

        /// <summary>
        /// Reads "{StaticResource key}" and "{Binding path, Name=value, ...}", nested ones included.
        /// </summary>
        private static object ParseMarkup(string text, List<object> ancestors)
        {
            var body = text.Substring(1, text.Length - 2).Trim();
            var space = body.IndexOf(' ');
            var arguments = space < 0 ? new List<string>() : SplitArguments(body.Substring(space + 1));
            var kind = space < 0 ? body : body.Substring(0, space);

            if (kind == "StaticResource")
                return FindResource(arguments[0].Trim(), ancestors);
            if (kind != "Binding")
                throw new NotSupportedException("Markup extension " + kind + " is not supported.");

            var binding = new Binding();
            foreach (var argument in arguments)
            {
                var equals = argument.IndexOf('=');
                var name = equals < 0 ? "Path" : argument.Substring(0, equals).Trim();
                var value = argument.Substring(equals + 1).Trim();
                var property = typeof(Binding).GetProperty(name);

                if (name == "Path")
                    property.SetValue(binding, new PropertyPath(value), null);
                else if (value.StartsWith("{"))
                    property.SetValue(binding, ParseMarkup(value, ancestors), null);
                else
                    property.SetValue(binding, BindingExpression.ChangeType(value, property.PropertyType), null);
            }
            return binding;
        }

        private static List<string> SplitArguments(string text)
        {
            var arguments = new List<string>();
            int depth = 0, start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '{')
                    depth++;
                else if (text[i] == '}')
                    depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    arguments.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            arguments.Add(text.Substring(start));
            return arguments;
        }

        private static object FindResource(string key, List<object> ancestors)
        {
            var scopes = ancestors.AsEnumerable().Reverse().Concat(new object[] { Application.Current });
            foreach (var scope in scopes)
            {
                var resources = scope is FrameworkElement ? ((FrameworkElement)scope).Resources
                    : scope is Application ? ((Application)scope).Resources : null;
                object value;
                if (resources != null && resources.TryGetValue(key, out value))
                    return value;
            }
            throw new InvalidOperationException("Cannot find a Resource with the Name/Key " + key);
        }

        /// <summary>
        /// The presentation namespace is this stand-in's System.Windows types; "clr-namespace:N;assembly=A"
        /// names N in A, or in any loaded assembly when A is left out.
        /// </summary>
        private static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            if (!ns.StartsWith("clr-namespace:"))
                return typeof(XamlReader).Assembly.GetExportedTypes().First(t => t.Name == name.LocalName);

            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            var fullName = parts[0] + "." + name.LocalName;
            if (parts.Length > 1)
                return Assembly.Load(parts[1].Substring("assembly=".Length)).GetType(fullName, true);
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).First(t => t != null);
        }
    }
}
