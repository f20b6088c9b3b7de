/*
 * Declares hooks to identify remoting recipients and to classify remoting exceptions.
 */
using System;

namespace GaltaVan.Util
{
	public interface IRecipientIdRetriever
	{
		object GetRecipientId(MarshalByRefObject mbr);
	}

	public interface IRemotingExceptionIdentifier
	{
		bool IsRemotingException(Exception e);
	}
}
