// Stand-in for FiveM's CitizenFX.Core script base, events and console, run by the stand-in Host (Host.cs).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        readonly Dictionary<Delegate, Task> ticking = new Dictionary<Delegate, Task>();

        public EventHandlerDictionary EventHandlers { get; } = new EventHandlerDictionary();

        public event Func<Task> Tick;

        public static Task Delay(int msecs = 0) => Host.Delay(msecs);

        /// <summary>
        /// Runs the server handlers at once, within this call, in this stub, unlike FiveM, which
        /// sends the event over the network to be handled later.
        /// </summary>
        public static void TriggerServerEvent(string eventName, params object[] args) => Host.Trigger(Host.ServerScripts, eventName, Host.Player, args);

        // Runs each Tick handler whose previous run has finished.
        internal void RunTicks()
        {
            foreach (Func<Task> tick in Tick?.GetInvocationList() ?? new Delegate[0])
            {
                if (!ticking.TryGetValue(tick, out Task running) || running.IsCompleted)
                {
                    ticking[tick] = tick();
                }
            }
        }
    }

    public class EventHandlerDictionary
    {
        readonly Dictionary<string, EventHandlerEntry> entries = new Dictionary<string, EventHandlerEntry>();

        public EventHandlerEntry this[string key]
        {
            get => entries.TryGetValue(key, out EventHandlerEntry entry) ? entry : entries[key] = new EventHandlerEntry();
            set => entries[key] = value;
        }
    }

    public class EventHandlerEntry
    {
        internal readonly List<Delegate> Handlers = new List<Delegate>();

        public static EventHandlerEntry operator +(EventHandlerEntry entry, Delegate handler)
        {
            entry.Handlers.Add(handler);
            return entry;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromSourceAttribute : Attribute { }

    public static class Debug
    {
        public static void WriteLine(string data) => Console.WriteLine(data);
    }
}
