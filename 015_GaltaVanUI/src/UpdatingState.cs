/*
 * Nesting counter for batched updates: IsUpdating is true while the count is above zero, and
 * EndUpdate lowers it by one.
 */
namespace GaltaVan.UI
{
	public sealed class UpdatingState
	{
		private int m_updateCount;

		public UpdateHandle BeginUpdate()
		{
			return new UpdateHandle(this);
		}

		public void EndUpdate()
		{
			DecreaseCounter();
		}

		public bool IsUpdating
		{
			get
			{
				return m_updateCount > 0;
			}
		}

		internal void IncreaseCounter()
		{
			m_updateCount++;
		}

		internal void DecreaseCounter()
		{
			m_updateCount--;
		}
	}
}
