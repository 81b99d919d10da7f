/*
 * Implements change notification for the view models. Set stores a value and raises its name only
 * when the value differs. RaisePropertyChanged then walks a map built once from the [DependsOn]
 * attributes on the concrete type's properties, and raises each dependent property at most once
 * per change. A path with two parts makes the base class subscribe to the current value of the
 * first property, so that a change of the named inner property raises the dependent property.
 * Dispose removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SoldeTor.Softphone.Core.ViewModels
{
    /// <summary>
    /// INotifyPropertyChanged with Set and RaisePropertyChanged. A change is passed on to the
    /// properties marked [DependsOn] that name it, and, for a path, to changes inside the value of
    /// the first property when that value notifies too.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Holds one subscription per followed property: the value that was subscribed to and its
        /// handler. It is kept so the handler can be removed when the value is replaced or on
        /// Dispose.
        /// </summary>
        private readonly Dictionary<string, (INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _followed =
            new Dictionary<string, (INotifyPropertyChanged, PropertyChangedEventHandler)>();

        /// <summary>
        /// Built lazily by Dependents. It maps a property name to the properties whose [DependsOn]
        /// path starts with that name, together with the inner name for two-part paths.
        /// </summary>
        private Dictionary<string, List<(string Property, string Inner)>> _dependents;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value raises nothing and returns false, so callers can tell whether a
            // change happened.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName, new HashSet<string>());
        }

        private void RaisePropertyChanged(string propertyName, HashSet<string> raised)
        {
            // The names already raised in this walk stop cycles and duplicates, and a null name
            // counts as empty. For example, if A and B both depend on State and B also depends on
            // A, a change of State raises State, A and B once each.
            if (!raised.Add(propertyName ?? string.Empty))
            {
                return;
            }

            // A name that matches a property of this type goes through the virtual overload, so a
            // derived class can add work. Any other name, including null, is raised exactly as
            // given.
            var propInfo = FindProperty(propertyName);
            if (propInfo != null)
            {
                RaisePropertyChanged(propInfo);
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            if (propertyName == null || !Dependents.TryGetValue(propertyName, out var dependents))
            {
                return;
            }

            // The first property's current value is followed again on every change of that
            // property, so the subscription moves to the new value.
            if (dependents.Any(d => d.Inner != null))
            {
                Follow(propertyName);
            }

            foreach (var dependent in dependents)
            {
                RaisePropertyChanged(dependent.Property, raised);
            }
        }

        /// <summary>
        /// Raises the change of one property; derived classes add work for certain properties.
        /// </summary>
        protected virtual void RaisePropertyChanged(PropertyInfo propInfo)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propInfo.Name));
        }

        /// <summary>
        /// Searches public and non-public instance properties by reflection on every call, and
        /// takes the first one whose name matches exactly.
        /// </summary>
        private PropertyInfo FindProperty(string propertyName)
            => propertyName == null
                ? null
                : GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(p => p.Name == propertyName);

        /// <summary>
        /// Subscribes to the current value of the property so changes inside it reach the
        /// dependents that name the inner property.
        /// </summary>
        private void Follow(string propertyName)
        {
            if (_followed.TryGetValue(propertyName, out var old))
            {
                old.Source.PropertyChanged -= old.Handler;
                _followed.Remove(propertyName);
            }

            // If the new value is null or does not notify, nothing is followed. The old
            // subscription has already been removed at this point.
            if (FindProperty(propertyName)?.GetValue(this) is not INotifyPropertyChanged source)
            {
                return;
            }

            PropertyChangedEventHandler handler = (sender, args) =>
            {
                // Each inner change goes through the public overload, so it starts its own walk
                // with a new set of raised names.
                foreach (var dependent in Dependents[propertyName].Where(d => d.Inner == args.PropertyName))
                {
                    RaisePropertyChanged(dependent.Property);
                }
            };
            source.PropertyChanged += handler;
            _followed[propertyName] = (source, handler);
        }

        /// <summary>
        /// Attributes with an empty path are skipped. Only the first two parts of a path are used:
        /// the outer property and the inner one.
        /// </summary>
        private Dictionary<string, List<(string Property, string Inner)>> Dependents
            => _dependents ??= GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(p => p.GetCustomAttributes<DependsOnAttribute>(true)
                    .Where(a => a.Path.Length > 0)
                    .Select(a => (On: a.Path[0], Property: p.Name, Inner: a.Path.Length > 1 ? a.Path[1] : null)))
                .GroupBy(d => d.On)
                .ToDictionary(g => g.Key, g => g.Select(d => (d.Property, d.Inner)).ToList());

        public virtual void Dispose()
        {
            foreach (var followed in _followed.Values)
            {
                followed.Source.PropertyChanged -= followed.Handler;
            }

            _followed.Clear();
        }
    }
}
