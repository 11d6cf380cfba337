// Stand-in for the Develope CMS framework: the event bus of one scope (request or circuit): publish an event to the subscribed handlers.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Develope.Web.EventBus
{
    public interface IHandle<in T>
    {
        Task HandleAsync(T e);
    }

    public interface IScopedEventBus
    {
        Task PublishAsync<T>(T e);
        void Subscribe(object handler);
        void Unsubscribe(object handler);
    }

    public class ScopedEventBus : IScopedEventBus
    {
        private readonly List<object> handlers = new();

        public void Subscribe(object handler)
        {
            lock (handlers) if (!handlers.Contains(handler)) handlers.Add(handler);
        }

        public void Unsubscribe(object handler)
        {
            lock (handlers) handlers.Remove(handler);
        }

        public async Task PublishAsync<T>(T e)
        {
            List<IHandle<T>> targets;
            lock (handlers) targets = handlers.OfType<IHandle<T>>().ToList();
            foreach (var h in targets) await h.HandleAsync(e);
        }
    }
}

namespace Develope.Web.Configs
{
    /// <summary>Named by the shop's imports only.</summary>
    public class FrontOptions { }
}
