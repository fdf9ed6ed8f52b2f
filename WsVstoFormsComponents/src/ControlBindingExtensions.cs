using System;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace WsVsto.Forms.Components
{
    public static class ControlBindingExtensions
    {
        /// <summary>
        /// Binds a control property to a data source property, both named by lambdas, e.g.
        /// textBox.Bind(c => c.Text, vm, x => x.Email). The source is written on validation unless
        /// another mode is given.
        /// </summary>
        public static Binding Bind<TControl, TControlValue, TSource, TSourceValue>(this TControl control,
            Expression<Func<TControl, TControlValue>> controlProperty, TSource dataSource,
            Expression<Func<TSource, TSourceValue>> dataSourceProperty,
            DataSourceUpdateMode updateMode = DataSourceUpdateMode.OnValidation)
            where TControl : Control
        {
            return control.DataBindings.Add(PropertyName(controlProperty), dataSource, PropertyName(dataSourceProperty),
                true, updateMode);
        }

        private static string PropertyName(LambdaExpression property)
        {
            var body = property.Body is UnaryExpression conversion ? conversion.Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
