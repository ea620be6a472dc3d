/*
 * Connects WebMiniServer to the remoting server channel. When the channel builds its sink chain it
 * calls CreateSink. CreateSink first builds the rest of the chain from any next provider, then
 * returns a WebMiniServerChannelSink holding that chain and the server.
 */
using System.Runtime.Remoting.Channels;

namespace BradeRix.Http
{	
	/// <summary>
	/// Sink provider in the server sink chain.
	/// </summary>
	internal class WebMiniServerChannelSinkProvider : IServerChannelSinkProvider
	{
		private WebMiniServer webServer;
		private IServerChannelSinkProvider next = null;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="webServer"></param>
		public WebMiniServerChannelSinkProvider(WebMiniServer webServer)
		{			
			this.webServer = webServer;
		}
			
		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="channelData"></param>
		public void GetChannelData(IChannelDataStore channelData)
		{
		}
		
		/// <summary>
		/// Creates a WebMiniServerChannelSink using the specified IChannelReceiver.
		/// </summary>
		/// <param name="channel"></param>
		/// <returns></returns>
		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			IServerChannelSink nextSink = null;
			if(next != null)
			{
				// The downstream sink is created first so the new sink can be given it. With no
				// next provider it gets null.
				nextSink = next.CreateSink(channel);
			}
			return new WebMiniServerChannelSink(webServer, nextSink);
		}

		/// <summary>
		/// Sets/Gets the IServerChannelSinkProvider object that represents the next provider in the chain.
		/// </summary>
		public IServerChannelSinkProvider Next
		{
			set
			{
				next = value;				
			}
			get
			{
				return next;
			}
		}
	}
}
