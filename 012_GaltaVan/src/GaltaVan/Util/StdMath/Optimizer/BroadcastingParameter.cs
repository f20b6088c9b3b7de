/*
 * Holds a parameter's current value, passes each new value to an inner setter and then calls each
 * subscriber with the integer context it registered with, so dependent values can be recomputed.
 * Subscribers sit in two parallel arrays with nSubscribers valid entries, grown by
 * MemUtilities.realloc when full.
 */
namespace GaltaVan.Util.StdMath.Optimizer
{
	/// <summary>Parameter that forwards its value to a setter and notifies its subscribers of every change.</summary>
	internal class BroadcastingParameter : ParameterSetter, Parameter
	{
		protected internal ParameterSetter setter;
		private int nSubscribers;
		private double value;
		private ParameterSubscriber[] subscribers = new ParameterSubscriber[0];
		private int[] subscriberContexts = new int[0];
		internal BroadcastingParameter(ParameterSetter setter)
		{
			this.setter = setter;
		}

		internal void addSubscriber(ParameterSubscriber subscriber, int context)
		{
			if (nSubscribers >= subscribers.Length)
			{
				subscribers = (ParameterSubscriber[])MemUtilities.realloc(subscribers);
				subscriberContexts = MemUtilities.realloc(subscriberContexts);
			}
			subscribers[nSubscribers] = subscriber;
			subscriberContexts[nSubscribers] = context;
			nSubscribers++;
		}

		/// <summary>
		/// Searches from the end, so only the most recently added matching entry is removed; later
		/// entries shift down one place and stay paired with their contexts. An absent subscriber
		/// is ignored.
		/// </summary>
		internal void removeSubscriber(ParameterSubscriber subscriber)
		{
			for (int i = nSubscribers; --i >= 0; )
			{
				if (subscribers[i] == subscriber)
				{
					for (int j = i + 1; j < nSubscribers; j++)
					{
						subscribers[j - 1] = subscribers[j];
						subscriberContexts[j - 1] = subscriberContexts[j];
					}
					nSubscribers--;
					break;
				}
			}
		}

		/// <summary>
		/// The setter is updated before subscribers run, in registration order, and Value already
		/// returns the new value when they do.
		/// </summary>
		public void Set(double value)
		{
			this.value = value;
			setter.Set(value);
			for (int i = 0; i < nSubscribers; i++)
			{
				subscribers[i].onModification(subscriberContexts[i]);
			}
		}

		public double Value
		{
			get { return value; }
		}
	}
}
