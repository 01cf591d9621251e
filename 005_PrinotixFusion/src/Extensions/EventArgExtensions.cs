/*
 * Raises a generic event from any EventArgs; the cast to T throws InvalidCastException when the
 * arguments are not of type T.
 */
using System;

namespace Prinotix.Fusion.Extensions
{
#pragma warning disable CA1000
    public static class EventArgExtensions
    {
        public static void RaiseEvent<T>(this EventArgs args, object sender, ref EventHandler<T> eventToRaise)
            where T : EventArgs
        {
            EventHandler<T> handler = eventToRaise;
            handler?.Invoke(sender, (T)args);
        }
    }
#pragma warning restore CA1000
}
