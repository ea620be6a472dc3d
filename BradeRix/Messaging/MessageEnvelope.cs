/*
 * Serializable message record whose address, ID and body fields are typed object, so their
 * contents must be serializable to be sent.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace BradeRix.Messaging
{
	[Serializable]
	public class MessageEnvelope
	{
		public MessageEnvelope()
		{
		}

		public object To;
		public object From;
		public object ReplyTo;
		public object MessageID;
		public object ReplyToMessageID;
		public object Body;
	}
}
