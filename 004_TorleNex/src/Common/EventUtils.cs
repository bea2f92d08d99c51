using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace TorleNex.Common
{
    /// <summary>
    /// Hooks handlers to the change events of lists and their items.
    /// </summary>
    public static class EventUtils
    {
        private const string LIST_CHANGED_EVENT = "ListChanged";
        private const BindingFlags INSTANCE_METHODS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Binds the target's method of the given name to the source's ListChanged event, whatever that
        /// event's handler type is, and returns the delegates bound (none when the source has no such event
        /// or the method does not fit it); detach them with DetachListChangedEvents.
        /// </summary>
        public static IList<Delegate> AttachListChangedEvents(object source, object target, string methodName)
        {
            var result = new List<Delegate>();
            var listChanged = source?.GetType().GetEvent(LIST_CHANGED_EVENT);
            var method = target?.GetType().GetMethod(methodName, INSTANCE_METHODS);
            if (listChanged == null || method == null)
                return result;
            var handler = Delegate.CreateDelegate(listChanged.EventHandlerType, target, method, false);
            if (handler == null)
                return result;
            listChanged.AddEventHandler(source, handler);
            result.Add(handler);
            return result;
        }

        public static void DetachListChangedEvents(object source, IEnumerable<Delegate> handlers)
        {
            var listChanged = source?.GetType().GetEvent(LIST_CHANGED_EVENT);
            if (listChanged == null || handlers == null)
                return;
            foreach (var handler in handlers)
            {
                if (handler != null && listChanged.EventHandlerType.IsInstanceOfType(handler))
                    listChanged.RemoveEventHandler(source, handler);
            }
        }

        /// <summary>
        /// Hooks the handler to the PropertyChanged event of each item of the list that has one, once:
        /// items already hooked are not hooked twice.
        /// </summary>
        public static void AttachPropertyChangedEvents(object items, PropertyChangedEventHandler handler)
        {
            if (!(items is IEnumerable list))
                return;
            foreach (var item in list)
            {
                if (item is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged -= handler;
                    notifying.PropertyChanged += handler;
                }
            }
        }

        public static void DetachPropertyChangedEvents(object items, PropertyChangedEventHandler handler)
        {
            if (!(items is IEnumerable list))
                return;
            foreach (var item in list)
            {
                if (item is INotifyPropertyChanged notifying)
                    notifying.PropertyChanged -= handler;
            }
        }
    }
}
