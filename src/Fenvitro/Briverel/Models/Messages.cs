/*
 * Holds a named lock token and a lazily created Message singleton that bundles four
 * application-wide event sources: equalizer view requests, tab synchronization, and Shift key up
 * and down. Each source keeps a handler delegate that starts as an empty delegate, so Raise can
 * invoke it without a null check. Each source has a matching WPF WeakEventManager subclass.
 * Listeners register through that subclass's static AddListener, the manager subscribes its
 * DeliverEvent to the source's Event, and the manager holds listeners weakly instead of the
 * source's delegate holding them.
 */
using System;
using System.Windows;

namespace Fenvitro.Briverel.Models
{
   /// <summary>
   /// Carries only a name; ChainFilter stores it and forwards it to its children.
   /// </summary>
   public class LockObject
   {
      public string name;
   }

   class Message
   {
      private static Message _singleton;

      /// <summary>
      /// Created on first read and reused afterwards. The constructor is public, so separate
      /// Message instances with their own event sources can still be made.
      /// </summary>
      public static Message singleton
      {
         get
         {
            if (_singleton == null) _singleton = new Message();
            return _singleton;
         }
      }
      
      /// <summary>
      /// One source per event kind; raising on these shared instances reaches the listeners
      /// registered with the same instances.
      /// </summary>
      public Message.ViewEqEventSource viewEqEventSource;
      public Message.SyncTabEventSource syncTabEventSource;
      public Message.ShiftKeyUpEventSource shiftKeyUpEventSource;
      public Message.ShiftKeyDownEventSource shiftKeyDownEventSource;

      public Message()
      {
         viewEqEventSource = new Message.ViewEqEventSource();
         syncTabEventSource = new Message.SyncTabEventSource();
         shiftKeyUpEventSource = new Message.ShiftKeyUpEventSource();
         shiftKeyDownEventSource = new Message.ShiftKeyDownEventSource();

      }

      public class ShiftKeyDownEventSource
      {
         /// <summary>
         /// Starting from an empty delegate means handlers is never null, even after the last
         /// subscriber is removed, so Raise needs no check.
         /// </summary>
         private EventHandler<EventArgs> handlers = delegate { };
         public void Raise()
         {
             handlers(this, EventArgs.Empty);
         }

         /// <summary>
         /// Custom add and remove route subscriptions into the private handlers field that Raise
         /// invokes.
         /// </summary>
         public event EventHandler<EventArgs> Event
         {
             add { handlers += value; }
             remove { handlers -= value; }
         }
      }

      public class ShiftKeyDownEventManager : WeakEventManager
      {
         public ShiftKeyDownEventManager()
         {
         }

         /// <summary>
         /// Returns the manager registered for this type, creating and registering one on first use
         /// so every caller shares it.
         /// </summary>
         private static ShiftKeyDownEventManager CurrentManager
         {
             get
             {
                 ShiftKeyDownEventManager manager = (ShiftKeyDownEventManager)GetCurrentManager(typeof(ShiftKeyDownEventManager));
                 if (manager == null)
                 {
                     manager = new ShiftKeyDownEventManager();
                     SetCurrentManager(typeof(ShiftKeyDownEventManager), manager);
                 }
                 return manager;
             }
         }

         /// <summary>
         /// The manager keeps the listener through a weak reference, so the listener can be
         /// collected without removing itself; when the source raises, the listener's
         /// ReceiveWeakEvent is called with this manager's type.
         /// </summary>
         public static void AddListener(ShiftKeyDownEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedAddListener(source, listener);
         }

         public static void RemoveListener(ShiftKeyDownEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedRemoveListener(source, listener);
         }

         /// <summary>
         /// WeakEventManager calls this when the first listener is added for a source; the manager
         /// subscribes once and fans the event out to all weak listeners.
         /// </summary>
         protected override void StartListening(object source)
         {
             ((ShiftKeyDownEventSource) source).Event += this.DeliverEvent;
         }

         /// <summary>
         /// Called when no listeners remain for the source, detaching DeliverEvent.
         /// </summary>
         protected override void StopListening(object source)
         {
             ((ShiftKeyDownEventSource) source).Event -= this.DeliverEvent;
         }
      }

      public class ShiftKeyUpEventSource
      {
         private EventHandler<EventArgs> handlers = delegate { };
         public void Raise()
         {
             handlers(this, EventArgs.Empty);
         }

         public event EventHandler<EventArgs> Event
         {
             add { handlers += value; }
             remove { handlers -= value; }
         }
      }

      /// <summary>
      /// Same pattern as ShiftKeyDownEventManager, for ShiftKeyUpEventSource.
      /// </summary>
      public class ShiftKeyUpEventManager : WeakEventManager
      {
         public ShiftKeyUpEventManager()
         {
         }

         private static ShiftKeyUpEventManager CurrentManager
         {
             get
             {
                 ShiftKeyUpEventManager manager = (ShiftKeyUpEventManager)GetCurrentManager(typeof(ShiftKeyUpEventManager));
                 if (manager == null)
                 {
                     manager = new ShiftKeyUpEventManager();
                     SetCurrentManager(typeof(ShiftKeyUpEventManager), manager);
                 }
                 return manager;
             }
         }

         public static void AddListener(ShiftKeyUpEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedAddListener(source, listener);
         }

         public static void RemoveListener(ShiftKeyUpEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedRemoveListener(source, listener);
         }

         protected override void StartListening(object source)
         {
             ((ShiftKeyUpEventSource) source).Event += this.DeliverEvent;
         }

         protected override void StopListening(object source)
         {
             ((ShiftKeyUpEventSource) source).Event -= this.DeliverEvent;
         }
      }

      public class SyncTabEventSource
      {
         /// <summary>
         /// source and index carry the two values passed to Raise, while the event's sender is the
         /// SyncTabEventSource itself.
         /// </summary>
         public class SyncTabEventArgs : EventArgs 
         {
             public object source { get; set; }
             public int    index { get; set; }
         }

         private EventHandler<SyncTabEventArgs> handlers = delegate { };
         public void Raise(object source, int index)
         {
             handlers(this, new SyncTabEventArgs { source= source, index=index});
         }

         public event EventHandler<SyncTabEventArgs> Event
         {
             add { handlers += value; }
             remove { handlers -= value; }
         }
      }

      /// <summary>
      /// Same weak pattern, delivering SyncTabEventArgs to listeners.
      /// </summary>
      public class SyncTabEventManager : WeakEventManager
      {
         public SyncTabEventManager()
         {
         }

         private static SyncTabEventManager CurrentManager
         {
             get
             {
                 SyncTabEventManager manager = (SyncTabEventManager)GetCurrentManager(typeof(SyncTabEventManager));
                 if (manager == null)
                 {
                     manager = new SyncTabEventManager();
                     SetCurrentManager(typeof(SyncTabEventManager), manager);
                 }
                 return manager;
             }
         }

         public static void AddListener(SyncTabEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedAddListener(source, listener);
         }

         public static void RemoveListener(SyncTabEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedRemoveListener(source, listener);
         }

         protected override void StartListening(object source)
         {
             ((SyncTabEventSource) source).Event += this.DeliverEvent;
         }

         protected override void StopListening(object source)
         {
             ((SyncTabEventSource) source).Event -= this.DeliverEvent;
         }
      }

      public class ViewEqEventSource
      {
         /// <summary>
         /// strip carries the object passed to Raise, and the event's sender is the
         /// ViewEqEventSource.
         /// </summary>
         public class ViewEqEventArgs : EventArgs 
         {
             public object strip { get; set; }
         }

         private EventHandler<ViewEqEventArgs> handlers = delegate { };
         public void Raise(object strip)
         {
             handlers(this, new ViewEqEventArgs { strip= strip});
         }

         public event EventHandler<ViewEqEventArgs> Event
         {
             add { handlers += value; }
             remove { handlers -= value; }
         }
      }

      /// <summary>
      /// Same pattern again, delivering ViewEqEventArgs to weak listeners.
      /// </summary>
      public class ViewEqEventManager : WeakEventManager
      {
         public ViewEqEventManager()
         {
         }

         private static ViewEqEventManager CurrentManager
         {
             get
             {
                 ViewEqEventManager manager = (ViewEqEventManager)GetCurrentManager(typeof(ViewEqEventManager));
                 if (manager == null)
                 {
                     manager = new ViewEqEventManager();
                     SetCurrentManager(typeof(ViewEqEventManager), manager);
                 }
                 return manager;
             }
         }

         public static void AddListener(ViewEqEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedAddListener(source, listener);
         }

         public static void RemoveListener(ViewEqEventSource source, 
             IWeakEventListener listener)
         {
             CurrentManager.ProtectedRemoveListener(source, listener);
         }

         protected override void StartListening(object source)
         {
             ((ViewEqEventSource) source).Event += this.DeliverEvent;
         }

         protected override void StopListening(object source)
         {
             ((ViewEqEventSource) source).Event -= this.DeliverEvent;
         }
      }

   }
}
