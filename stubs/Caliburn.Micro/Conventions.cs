// Stand-in for Caliburn.Micro 3 (not served by a package registry): the x:Name conventions that IxleDex's
// views use. An element whose x:Name is a member of the view model is bound to it as Caliburn.Micro does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static partial class ViewModelBinder
    {
        private static void ApplyConventions(object viewModel, FrameworkElement view)
        {
            Type type = viewModel.GetType();
            List<FrameworkElement> elements = new List<FrameworkElement>();
            FindNamedElements(view, elements);
            foreach (FrameworkElement element in elements)
            {
                string name = element.Name;
                // Only a parameterless method matches here, while Caliburn.Micro matches a method
                // by its name alone and fills its parameters from the view.
                MethodInfo method = type.GetMethod(name, Type.EmptyTypes);
                PropertyInfo property = type.GetProperty(name);
                // This stub attaches an action only to buttons, while Caliburn.Micro attaches one
                // to any element whose type has a default event.
                if (element is ButtonBase && method != null)
                {
                    ((ButtonBase)element).Click += (sender, e) => method.Invoke(viewModel, null);
                    if (type.GetProperty("Can" + name) != null)
                        SetBinding(element, UIElement.IsEnabledProperty, "Can" + name, BindingMode.OneWay);
                }
                else if (property == null)
                    continue;
                else if (element is ToggleButton)
                    SetBinding(element, ToggleButton.IsCheckedProperty, name, ModeOf(property));
                else if (element is ContentControl)
                {
                    SetBinding(element, ContentControl.ContentProperty, name, BindingMode.OneWay, new ViewConverter());
                    // as Caliburn.Micro does, the child view fills the ContentControl unless the view says otherwise
                    if (element.ReadLocalValue(Control.HorizontalContentAlignmentProperty) == DependencyProperty.UnsetValue)
                        ((ContentControl)element).HorizontalContentAlignment = HorizontalAlignment.Stretch;
                    if (element.ReadLocalValue(Control.VerticalContentAlignmentProperty) == DependencyProperty.UnsetValue)
                        ((ContentControl)element).VerticalContentAlignment = VerticalAlignment.Stretch;
                }
                else if (element is TextBox)
                    SetBinding(element, TextBox.TextProperty, name, ModeOf(property));
                else if (element is TextBlock)
                    SetBinding(element, TextBlock.TextProperty, name, BindingMode.OneWay);
                else if (element is RangeBase)
                    SetBinding(element, RangeBase.ValueProperty, name, ModeOf(property));
                else if (element is Selector)
                {
                    SetBinding(element, ItemsControl.ItemsSourceProperty, name, BindingMode.OneWay);
                    // Caliburn.Micro's singular form: "ies" -> "y", else trailing "s" dropped
                    string singular = name.EndsWith("ies") ? name.Substring(0, name.Length - 3) + "y" : name.TrimEnd('s');
                    // Only the Selected prefix is tried here, while Caliburn.Micro also looks for
                    // Active and Current properties.
                    PropertyInfo selected = type.GetProperty("Selected" + singular);
                    if (selected != null)
                        SetBinding(element, Selector.SelectedItemProperty, selected.Name, ModeOf(selected));
                }
            }
        }

        // Named elements of the view, not looking into the child views that ContentControls hold
        private static void FindNamedElements(DependencyObject parent, List<FrameworkElement> elements)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element == null || element is UserControl)
                    continue;
                if (!string.IsNullOrEmpty(element.Name))
                    elements.Add(element);
                FindNamedElements(element, elements);
            }
        }

        private static BindingMode ModeOf(PropertyInfo property)
        {
            MethodInfo setter = property.GetSetMethod();
            return setter != null ? BindingMode.TwoWay : BindingMode.OneWay;
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty target, string path, BindingMode mode, IValueConverter converter = null)
        {
            if (BindingOperations.GetBindingBase(element, target) != null)
                return;
            Binding binding = new Binding(path) { Mode = mode, Converter = converter };
            if (target == TextBox.TextProperty)
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            element.SetBinding(target, binding);
        }

        // A ContentControl shows the view of the child view model that it holds, bound to it
        private class ViewConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                    return null;
                UIElement view = ViewLocator.LocateForModel(value);
                Bind(value, view);
                return view;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
