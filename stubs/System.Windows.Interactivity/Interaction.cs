// Stand-in for System.Windows.Interactivity (Interaction, BehaviorCollection), which is not served as a package.
// Written from its callers: the behaviors set on an element (Interaction.Behaviors in XAML) are attached to it as they are added.
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviors of one element.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject owner;

        /// <summary>
        /// Creates the collection of the given element.
        /// </summary>
        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += this.BehaviorCollection_CollectionChanged;
        }

        private void BehaviorCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }
            foreach (Behavior behavior in e.NewItems)
            {
                behavior.Attach(this.owner);
            }
        }

        /// <summary>
        /// Creates an empty collection (Freezable clone).
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection(null);
        }
    }

    /// <summary>
    /// Attached property holding the behaviors of an element.
    /// </summary>
    public static class Interaction
    {
        /// <summary>
        /// Behaviors attached property.
        /// </summary>
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Gets the behaviors of an element, creating the collection on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
