// Stand-in for System.Windows.Interactivity (Behavior, Behavior<T>), which is not served as a package.
// Written from its callers: a behavior is attached to one element and learns of it in OnAttached.
using System;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A piece of behaviour attached to one element.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        private readonly Type associatedType;

        /// <summary>
        /// Creates a behavior for elements of the given type.
        /// </summary>
        protected Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        /// <summary>
        /// The element this behavior is attached to.
        /// </summary>
        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches this behavior to an element.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == this.AssociatedObject)
            {
                return;
            }
            if (this.AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }
            if (dependencyObject != null && !this.associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(string.Format("{0} cannot be attached to {1}.", GetType().Name, dependencyObject.GetType().Name));
            }
            this.AssociatedObject = dependencyObject;
            this.OnAttached();
        }

        /// <summary>
        /// Called after the behavior is attached to its element.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Creates a new instance of the behavior's type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behavior for elements of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// Creates the behavior.
        /// </summary>
        protected Behavior() : base(typeof(T))
        {
        }

        /// <summary>
        /// The element this behavior is attached to.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
