/*
 * Defines the client-side handle for one outgoing MessageEnvelope. It exposes the outgoing and
 * reply envelopes, send and cancel, reply, timeout and error state, and disposal.
 */
using System;

namespace BradeRix.Messaging
{
	/// <summary>
	/// A client-side handle for an outgoing message.
	/// </summary>
	public interface IMessageSender : IDisposable
	{
		MessageEnvelope OutgoingEnvelope
		{
			get;
		}

		MessageEnvelope ReplyEnvelope
		{
			get;
		}

		bool Error
		{
			get;
		}

		void Send();

		void Cancel(bool bTryNetworkCancel);

		bool WasReplyReceived
		{
			get;
		}

		bool DidOperationTimeOut
		{
			get;
		}

		bool DidErrorOccur
		{
			get;
		}
	}

	public delegate void MessageSenderCallback(IMessageSender sender);
}
