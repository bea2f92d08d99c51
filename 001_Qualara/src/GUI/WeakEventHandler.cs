/*
 * Wraps an instance event handler so the event source holds no strong reference to the handler's
 * target. The wrapper keeps the target in a WeakReference and calls the method through an open
 * delegate that takes the target as its first argument. Once the target has been collected, the
 * next raise calls the unregister callback with the wrapper's own handler. MakeWeak builds the
 * wrapper by reflection, since the target type is known only at run time.
 */
using System;
using System.Reflection;

namespace Qualara.GUI
{
    public class WeakEventHandler<T, E> : IWeakEventHandler<E> where T : class where E : EventArgs
    {
        readonly WeakReference m_TargetRef;
        readonly OpenEventHandler m_OpenHandler;
        readonly EventHandler<E> m_Handler;
        UnregisterCallback<E> m_Unregister;

        public WeakEventHandler(EventHandler<E> eventHandler, UnregisterCallback<E> unregister)
        {
            m_TargetRef = new WeakReference(eventHandler.Target);
            // An open-instance delegate binds no target, so the method runs on whichever object is
            // passed as the first argument.
            m_OpenHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
            // Cached once so the delegate handed out and the one passed to unregister are the same
            // instance, which event removal needs in order to match.
            m_Handler = Invoke;
#pragma warning disable 169
            m_Unregister = unregister;
#pragma warning restore 169
        }

        public void Invoke(object sender, E e)
        {
            if (m_TargetRef.Target is T target && m_OpenHandler != null) {
#pragma warning disable 168
                m_OpenHandler(target, sender, e);
#pragma warning restore 168
            }
            else
            {
                // The target has been collected: ask the source to remove this handler, then drop
                // the callback so this runs only once.
                m_Unregister?.Invoke(m_Handler);
#pragma warning disable 169
                m_Unregister = null;
#pragma warning restore 169
            }
        }

        public EventHandler<E> Handler => m_Handler;

        public static implicit operator EventHandler<E>(WeakEventHandler<T, E> weh)
        {
            return weh.m_Handler;
        }

        delegate void OpenEventHandler(T @this, object sender, E e);
    }
    
    public static class EventHandlerExtensions
    {
        public static EventHandler<TE> MakeWeak<TE>(this EventHandler<TE> eventHandler, UnregisterCallback<TE> unregister) where TE : EventArgs
        {
            if(eventHandler == null)
            {
                throw new ArgumentNullException(nameof(eventHandler));
            }

            if(eventHandler.Method.IsStatic || eventHandler.Target == null)
            {
                throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));
            }

            // The method's declaring type is used for T so the open delegate's first parameter
            // matches the method.
            var wehType = typeof(WeakEventHandler<,>).MakeGenericType(eventHandler.Method.DeclaringType, typeof(TE));
            var wehConstructor = wehType.GetConstructor(new[] { typeof(EventHandler<TE>), typeof(UnregisterCallback<TE>) });
            var weh = (IWeakEventHandler<TE>) wehConstructor.Invoke(new object[] { eventHandler, unregister });
            // Callers subscribe this delegate; while the event holds it, it keeps the wrapper
            // alive.
            return weh.Handler;
        }
    }
}
