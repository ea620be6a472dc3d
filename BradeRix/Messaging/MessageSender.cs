/*
 * Implements IMessageSender for one envelope created through
 * MessageClientProcessor.CreateMessageSender. It keeps the outgoing envelope and its processor
 * exactly as given.
 */
namespace BradeRix.Messaging
{
	internal class MessageSender : IMessageSender
	{
		public MessageSender(MessageEnvelope outgoingEnvelope, MessageClientProcessor clientProcessor)
		{
			// The envelope is stored by reference, so changes made through OutgoingEnvelope are
			// seen by anyone else holding it.
			this.outgoingEnvelope = outgoingEnvelope;
			this.clientProcessor = clientProcessor;
		}

		private MessageEnvelope outgoingEnvelope;
		private MessageClientProcessor clientProcessor;

		public MessageEnvelope OutgoingEnvelope
		{
			get
			{
				return outgoingEnvelope;
			}
		}

		public MessageEnvelope ReplyEnvelope
		{
			get
			{
				return null;
			}
		}

		public bool Error
		{
			get
			{
				return false;
			}
		}

		public void Send()
		{
		}

		public void Cancel(bool bTryNetworkCancel)
		{
		}

		public bool WasReplyReceived
		{
			get
			{
				return false;
			}
		}

		public bool DidOperationTimeOut
		{
			get
			{
				return false;
			}
		}

		public bool DidErrorOccur
		{
			get
			{
				return false;
			}
		}

		public void Dispose()
		{
		}
	}
}
