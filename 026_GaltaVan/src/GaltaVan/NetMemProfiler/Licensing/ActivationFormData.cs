/*
 * Holds the three text fields of an activation form and raises PropertyChanged with the property's
 * name whenever one of them takes a different value. Getters return an empty string in place of
 * null.
 */
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Licensing
{
	public class ActivationFormData : INotifyPropertyChanged
	{
		private string m_offlineActivationKey;

		private string m_userEMail;

		private string m_userName;

		public event PropertyChangedEventHandler PropertyChanged;

		public string OfflineActivationKey
		{
			get
			{
				return m_offlineActivationKey ?? "";
			}
			set
			{
				// Assigning an equal value raises no event, but a null field set to "" still
				// counts as a change.
				if (m_offlineActivationKey != value)
				{
					m_offlineActivationKey = value;
					NotifyPropertyChanged("OfflineActivationKey");
				}
			}
		}

		public string UserEMail
		{
			get
			{
				return m_userEMail ?? "";
			}
			set
			{
				if (m_userEMail != value)
				{
					m_userEMail = value;
					NotifyPropertyChanged("UserEMail");
				}
			}
		}

		public string UserName
		{
			get
			{
				return m_userName ?? "";
			}
			set
			{
				if (m_userName != value)
				{
					m_userName = value;
					NotifyPropertyChanged("UserName");
				}
			}
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			// With no subscribers, nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
