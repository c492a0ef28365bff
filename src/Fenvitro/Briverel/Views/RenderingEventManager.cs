using System;
using System.Windows;
using System.Windows.Media;

namespace Fenvitro.Briverel.Views
{
    /// <summary>
    /// Forwards the per-frame CompositionTarget.Rendering event through a weak reference. A static
    /// event would otherwise hold every subscribed control alive for the lifetime of the
    /// application.
    /// </summary>
    public class RenderingEventManager : System.Windows.WeakEventManager
    {
        /// <summary>Provides functionality to register for an event.</summary>
        /// <param name="listener">Object to register for the event</param>
        public static void AddListener(IWeakEventListener listener)
        {
            // The source is null because CompositionTarget.Rendering is static, so there is no
            // object to attach the listener to.
            CurrentManager.ProtectedAddListener(null, listener);
        }

        /// <summary>Provides functionality to unregister for an event.</summary>
        /// <param name="listener">Object to unregister</param>
        public static void RemoveListener(IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(null, listener);
        }

        /// <summary>returns the WeakEventManager to use for this type.</summary>
        private static RenderingEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(RenderingEventManager);
                // There is one manager per type, held by the WeakEventManager base. It is created
                // lazily on first access.
                RenderingEventManager manager = (RenderingEventManager)GetCurrentManager(managerType);

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new RenderingEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
        /// <summary>Start listening for the event (register with the event source).</summary>
        protected sealed override void StartListening(object source)
        {
            // The base calls this once, when the first listener is added for the null source.
            CompositionTarget.Rendering += new EventHandler(OnEventHandler);
        }

        /// <summary>Stop listening for the event (unregister with the event source).</summary>
        protected sealed override void StopListening(object source)
        {
            // A freshly built delegate still removes the earlier one, because delegates compare
            // equal by target and method.
            CompositionTarget.Rendering -= new EventHandler(OnEventHandler);
        }

        /// <summary>Event handler for Rendering events.</summary>
        private void OnEventHandler(object sender, EventArgs ev)
        {
            // Delivers to every live listener registered under the null source.
            DeliverEvent(null, ev);
        }
    }
}
