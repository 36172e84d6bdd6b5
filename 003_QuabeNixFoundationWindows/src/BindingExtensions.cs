/*
 * Evaluates WPF data bindings without putting anything in the visual tree. To read a value, the
 * binding is attached to a private dependency object and that object's property is read back. To
 * test a path, the binding goes onto a TextBlock and the expression status is checked, with
 * binding trace output switched off while it runs. A binding can also be rebuilt into a new
 * Binding from its settable properties.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JetBrains.Annotations;

namespace QuabeNix.Foundation.Windows
{
    [UsedImplicitly]
    public static class BindingExtensions
    {
        public static object GetBoundValue(this object source, PropertyPath path, IValueConverter converter = null, object converterParameter = null)
        {
            var binding = new Binding
            {
                Path = path,
                Source = source,
                Converter = converter,
                ConverterParameter = converterParameter
            };

            return GetValue(binding);
        }

        public static object GetBoundValue(this object source, string path, IValueConverter converter = null, object converterParameter = null)
        {
            // The string path is wrapped in a PropertyPath, so both overloads produce the same
            // binding.
            return GetBoundValue(source, new PropertyPath(path), converter, converterParameter);
        }

        public static object GetValue(this Binding binding)
        {
            // A new target object is created on each call, so no binding state carries over
            // between calls.
            var dummy = new DummyDependencyObject();
            BindingOperations.SetBinding(dummy, DummyDependencyObject.ValueProperty, binding);
            // The value comes from the binding engine writing to the target property, so it is the
            // result after the converter, if one was given.
            return dummy.Value;
        }

        [UsedImplicitly]
        public static bool TestBindingPath(this object @object, string path)
        {
            // The current trace level is saved so that a bad path does not write binding-error
            // output, and the finally block restores it even if binding throws.
            var currentLevel = PresentationTraceSources.DataBindingSource.Switch.Level;
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Off;

            try
            {
                var textBlock = new TextBlock();
                var binding = new Binding(path) {Source = @object};
                BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, binding);
                var expression = textBlock.GetBindingExpression(TextBlock.TextProperty);
                // Only PathError counts as a failure; any other status, such as Unattached or
                // UpdateTargetError, returns true.
                return expression.Status != BindingStatus.PathError;
            }
            finally
            {
                PresentationTraceSources.DataBindingSource.Switch.Level = currentLevel;
            }
        }

        public static Binding Copy(this Binding binding)
        {
            var copy = new Binding
            {
                Path = binding.Path,
                Converter = binding.Converter,
                ConverterParameter = binding.ConverterParameter,
                StringFormat = binding.StringFormat,
                XPath = binding.XPath,
                ValidatesOnExceptions = binding.ValidatesOnExceptions,
                ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter,
                TargetNullValue = binding.TargetNullValue,
                NotifyOnValidationError = binding.NotifyOnValidationError,
                NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated,
                NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated,
                Mode = binding.Mode,
                IsAsync = binding.IsAsync,
                FallbackValue = binding.FallbackValue,
                ConverterCulture = binding.ConverterCulture,
                BindsDirectlyToSource = binding.BindsDirectlyToSource,
                BindingGroupName = binding.BindingGroupName,
                AsyncState = binding.AsyncState
            };

            // Source, RelativeSource and ElementName exclude each other on a Binding, and setting
            // more than one throws. So each is copied only when the original has it set.
            if (binding.Source != null)
                copy.Source = binding.Source;

            if (binding.RelativeSource != null)
                copy.RelativeSource = binding.RelativeSource;

            if (binding.ElementName.IsNotEmpty())
                copy.ElementName = binding.ElementName;

            return copy;
        }

        private sealed class DummyDependencyObject : DependencyObject
        {
            /// <summary>
            /// The property is registered with a null default value, and the CLR wrapper only reads
            /// it, so the binding is its only writer.
            /// </summary>
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DummyDependencyObject), new FrameworkPropertyMetadata(null));
            public object Value { get { return GetValue(ValueProperty); } }
        }
    }
}
