using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace SolveRex.ViewModel
{
    /// <summary>
    /// Base of the view models and device models: raises PropertyChanged.
    /// Serializable and a reference data contract, since the device models deriving from it are
    /// deep-copied and saved with DataContractSerializer.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property named by the expression, e.g. () => Name.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            this.OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        /// <summary>
        /// Raises PropertyChanged for the given property name.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged with an empty name, so bindings re-read every property.
        /// </summary>
        protected void RaiseAllPropertyChanged()
        {
            this.OnPropertyChanged(string.Empty);
        }
    }
}
