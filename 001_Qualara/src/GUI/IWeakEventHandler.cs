using System;

namespace Qualara.GUI
{
    /// <summary>
    /// Takes a handler off the event it was subscribed to.
    /// </summary>
    public delegate void UnregisterCallback<E>(EventHandler<E> eventHandler) where E : EventArgs;

    /// <summary>
    /// A handler that reaches its listener only while the listener lives.
    /// </summary>
    public interface IWeakEventHandler<E> where E : EventArgs
    {
        EventHandler<E> Handler { get; }
    }
}
