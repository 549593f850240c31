// Stand-in for the Blend SDK's System.Windows.Interactivity, as the pages' markup uses it: an
// EventTrigger in Interaction.Triggers that, when the element's event fires, invokes its actions
// (MvvmLight's EventToCommand) with the event's arguments.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("Triggers", typeof(TriggerCollection), typeof(Interaction), null);

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null) obj.SetValue(TriggersProperty, triggers = new TriggerCollection(obj));
            return triggers;
        }
    }

    public sealed class TriggerCollection : Collection<EventTrigger>
    {
        private readonly DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject) { _associatedObject = associatedObject; }

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(_associatedObject);
        }
    }

    [ContentProperty("Actions")]
    public class EventTrigger : DependencyObject
    {
        public EventTrigger() { Actions = new List<object>(); }

        public string EventName { get; set; }

        public List<object> Actions { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            var evt = obj.GetType().GetEvent(EventName);
            if (evt == null) throw new XamlParseException(obj.GetType().Name + " has no event " + EventName);
            var handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // Each action is called through a public Invoke(object) found by reflection, not
            // through a TriggerAction base type as in the Blend SDK, so an action here must have
            // such a method.
            foreach (var action in Actions)
                action.GetType().GetMethod("Invoke", new[] { typeof(object) }).Invoke(action, new object[] { e });
        }
    }
}
