/*
 * Creates client-side handles for outgoing messages. Each CreateMessageSender call returns a new
 * MessageSender holding the given envelope and a reference to this processor.
 */
using System.Collections;

namespace BradeRix.Messaging
{
	public class MessageClientProcessor
	{
		public MessageClientProcessor()
		{
		}

		/// <summary>
		/// Hashtable of message senders.  Senders are keyed
		/// by their outgoing MessageID.
		/// </summary>
		private Hashtable messageSenderTable = new Hashtable();

		/// <summary>
		/// Creates a message sender for the given message envelope.
		/// This creates a client-side "promise" which can be used
		/// to access the reply envelope or for other management.
		/// </summary>
		/// <param name="outgoingEnvelope">A message envelope with a non-null MessageID.</param>
		/// <returns>Returns a message sender for that specified message envelope.</returns>
		public IMessageSender CreateMessageSender(MessageEnvelope outgoingEnvelope)
		{
			// No check is made on the envelope here, and every call yields a separate sender, even
			// for the same envelope.
			return new MessageSender(outgoingEnvelope, this);
		}
	}
}
