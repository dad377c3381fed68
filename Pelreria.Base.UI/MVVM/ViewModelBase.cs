using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Pelreria.Base.MVVM
{
    /// <summary>
    /// Base of every view model: property change notification and a value store keyed by the
    /// property named in the expression, e.g. GetValue(() => Title).
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The stored value, or the type's default when none was set.
        /// </summary>
        protected T GetValue<T>(Expression<Func<T>> property)
        {
            object value;
            return values.TryGetValue(GetName(property), out value) ? (T)value : default(T);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the stored one.
        /// </summary>
        protected void SetValue<T>(Expression<Func<T>> property, T value)
        {
            string name = GetName(property);
            object old;
            if (values.TryGetValue(name, out old) && Equals(old, value))
            {
                return;
            }

            values[name] = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
