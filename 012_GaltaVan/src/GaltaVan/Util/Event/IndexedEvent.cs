using System;

namespace GaltaVan.Util.Event
{
	/// <summary>
	/// An event with support for synchronous replies
	/// </summary>
	public class IndexedEvent : ICloneable
	{
		/// <summary>
		/// Offset constant available to subclasses.
		/// </summary>
		protected const int EVENT_TAIL = 100;

		/// <summary>
		/// Ident of the event.
		/// </summary>
		public int idEvent;

		/// <summary>
		/// Additional event data.
		/// </summary>
		public int data;

		/// <summary>
		/// Object bound to the event
		/// </summary>
		public object _object;

        public IndexedEvent()
        {
        }

        public IndexedEvent(int idEvent, int data, object _object)
        {
            this.idEvent = idEvent;
            this.data = data;
            this._object = _object;
        }

        public IndexedEvent(int idEvent)
        {
            this.idEvent = idEvent;
        }

        public IndexedEvent(int idEvent, int data)
        {
            this.idEvent = idEvent;
            this.data = data;
        }

        public IndexedEvent(int idEvent, object _object)
        {
            this.idEvent = idEvent;
            this._object = _object;
        }

        /// <summary>
        /// Shallow copy: the clone shares the _object reference with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
	}
}
