// Stand-in for Silverlight's System.Windows.Data bindings, one way: a bound property takes the value
// at the binding's path of its Source (or of the element's DataContext), again whenever the
// DataContext or a property on the path changes (INotifyPropertyChanged); through its Converter if it has one. A TwoWay binding also
// writes back the value of a control that changes it itself (ListBox.SelectedItem).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        /// <summary>
        /// Left unset, Mode is 0, a value no member names, while Silverlight's Binding defaults to
        /// OneWay; only TwoWay is tested here, so an unset Mode acts as one-way.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
    }

    public sealed class BindingExpression
    {
        private readonly DependencyObject _target;
        private readonly PropertyInfo _property;
        private readonly Binding _binding;
        private readonly List<INotifyPropertyChanged> _watched = new List<INotifyPropertyChanged>();

        private BindingExpression(DependencyObject target, PropertyInfo property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        internal static void Attach(DependencyObject target, PropertyInfo property, Binding binding)
        {
            var expression = new BindingExpression(target, property, binding);
            var fe = target as FrameworkElement;
            if (fe != null) (fe.Bindings ?? (fe.Bindings = new List<BindingExpression>())).Add(expression);
            expression.Refresh();
        }

        /// <summary>Re-evaluates the bindings of the element and of every element under it.</summary>
        internal static void RefreshTree(UIElement element)
        {
            var fe = element as FrameworkElement;
            if (fe != null && fe.Bindings != null) foreach (var b in fe.Bindings.ToArray()) b.Refresh();
            foreach (var child in element.TreeChildren) RefreshTree(child);
        }

        /// <summary>A TwoWay binding of the element's property hands the property's new value back to the path of its source.</summary>
        internal static void UpdateSource(FrameworkElement target, string property)
        {
            if (target.Bindings == null) return;
            foreach (var b in target.Bindings.ToArray())
            {
                if (b._binding.Mode != BindingMode.TwoWay || b._property.Name != property) continue;
                var parts = b._binding.Path.Path.Split('.');
                var source = b._binding.Source ?? target.DataContext;
                for (int i = 0; i < parts.Length - 1 && source != null; i++) source = source.GetType().GetProperty(parts[i]).GetValue(source);
                var p = source == null ? null : source.GetType().GetProperty(parts[parts.Length - 1]);
                // The target's value is written back as it is, without ConvertBack, while
                // Silverlight passes it through the binding's converter first.
                if (p != null && p.CanWrite) p.SetValue(source, b._property.GetValue(target));
            }
        }

        private void Refresh()
        {
            foreach (var w in _watched) w.PropertyChanged -= OnSourceChanged;
            _watched.Clear();
            object value = _binding.Source;
            if (value == null)
            {
                var fe = _target as FrameworkElement;
                if (_binding.ElementName != null && fe != null) value = fe.FindName(_binding.ElementName);
                else if (_property.Name == "DataContext") value = fe != null && fe.TreeParent != null ? fe.TreeParent.GetValue(FrameworkElement.DataContextProperty) : null;
                else if (fe != null) value = fe.DataContext;
            }
            var path = _binding.Path == null ? "" : _binding.Path.Path;
            foreach (var part in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) break;
                var name = part;
                int bracket = part.IndexOf('[');
                if (bracket >= 0) name = part.Substring(0, bracket);
                var notify = value as INotifyPropertyChanged;
                // Every mode subscribes here and so follows later source changes, OneTime
                // included, which a OneTime binding in Silverlight does not.
                if (notify != null) { notify.PropertyChanged += OnSourceChanged; _watched.Add(notify); }
                if (name.Length > 0)
                {
                    var p = value.GetType().GetProperty(name);
                    value = p == null ? null : p.GetValue(value);
                }
                if (bracket >= 0 && value is IList)
                {
                    int index = int.Parse(part.Substring(bracket + 1, part.IndexOf(']') - bracket - 1));
                    var list = (IList)value;
                    value = index < list.Count ? list[index] : null;
                }
            }
            // The converter parameter is always null, because this Binding has no
            // ConverterParameter to pass.
            if (_binding.Converter != null) value = _binding.Converter.Convert(value, _property.PropertyType, null, CultureInfo.CurrentCulture);
            if (value is string && _property.PropertyType != typeof(string) && _property.PropertyType != typeof(object))
                value = XamlLoader.Convert((string)value, _property.PropertyType, null);
            if (value == null && _property.PropertyType.IsValueType) return;
            if (value != null && !_property.PropertyType.IsInstanceOfType(value) && value is IConvertible && typeof(IConvertible).IsAssignableFrom(_property.PropertyType))
                value = Convert.ChangeType(value, _property.PropertyType);
            _property.SetValue(_target, value);
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_target.CheckAccess()) Refresh();
            else _target.Dispatcher.BeginInvoke(Refresh);
        }
    }
}
