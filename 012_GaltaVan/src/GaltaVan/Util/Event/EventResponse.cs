/*
 * Pairs an int with an object, with one shared static instance.
 */
using System;

namespace GaltaVan.Util.Event
{
    public class EventResponse
    {
        public static EventResponse handled = new EventResponse();
        public int data;
        public Object _object;
    }
}
