/*
 * Runs callbacks after countdowns. AddEvent puts a pooled TimeEvent into NewEvents; Animate moves
 * those into Events, subtracts the elapsed time, fires and recycles each one that reaches zero,
 * and keeps the rest by swapping the Events and Keepers arrays. Events added from inside a
 * callback wait in NewEvents until the next Animate.
 */
using Utilities;

namespace GameObjects
{
    public class EventTimer
    {
        private const int InitialSize = 10;

        ExtendableArray<TimeEvent> Events;
        ExtendableArray<TimeEvent> NewEvents;
        ExtendableArray<TimeEvent> RecycledEvents;
        ExtendableArray<TimeEvent> Keepers;

        public EventTimer()
        {
            Events = new ExtendableArray<TimeEvent>(InitialSize);
            NewEvents = new ExtendableArray<TimeEvent>(InitialSize);
            Keepers = new ExtendableArray<TimeEvent>(InitialSize);
            RecycledEvents = new ExtendableArray<TimeEvent>(InitialSize);

            for (int a = 0; a < InitialSize; a++)
            {
                RecycledEvents.Add( new TimeEvent() );
            }
        }
        public void Clear()
        {
            // Animate(0) first merges pending events and fires any whose time is already at or
            // below zero before the rest are recycled unfired.
            Animate(0);

            for (int a = 0; a < Events.Count; a++)
            {
                RecycledEvents.Add(Events[a]);
            }

            Events.ClearAndNull(null);
            NewEvents.ClearAndNull(null);
            Keepers.ClearAndNull(null);

            for (int a = 0; a < RecycledEvents.Count; a++)
            {
                // Dropping the delegates stops pooled entries from keeping callback targets
                // reachable.
                RecycledEvents[a].Event = null;
            }
        }

        public void AddEvent(EventTimerElapsedDelegateF Event, float Time)
        {
            TimeEvent TheTimeEvent;

            if (RecycledEvents.Count == 0)
            {
                TheTimeEvent = new TimeEvent();
            }
            else
            {
                TheTimeEvent = RecycledEvents.RemoveFromTail();
            }

            TheTimeEvent.Event = Event;
            TheTimeEvent.Time = Time;

            NewEvents.Add(TheTimeEvent);            
        }

        public void Animate(float SecondsElapsed)
        {
            int a;
            for (a = 0; a < NewEvents.Count; a++)
            {
                Events.Add(NewEvents[a]);
            }

            NewEvents.Clear();
            Keepers.Clear();

            for (a = 0; a < Events.Count; a++)
            {
                Events[a].Time -= SecondsElapsed;

                // For example Time 0.3 with steps of 0.2 becomes 0.1 and is kept, then -0.1 and
                // fires; the overshoot is not carried anywhere.
                if (Events[a].Time <= 0)
                {
                    Events[a].Event();

                    RecycledEvents.Add(Events[a]);
                }
                else
                {
                    Keepers.Add(Events[a]);
                }
            }
            // The swap reuses both arrays instead of allocating; Keepers is emptied at the start
            // of the next call.
            ExtendableArray<TimeEvent> Temp = Events;
            Events = Keepers;
            Keepers = Temp;
        }
        
        // Nested Classes
        public delegate void EventTimerElapsedDelegateF();
        private class TimeEvent
        {
            public EventTimerElapsedDelegateF Event;
            public float Time;
        }
    }
}
