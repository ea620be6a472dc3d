namespace BradeRix.Transports
{
	/// <summary>
	/// Called when a blob is received over UDP.
	/// </summary>
	public delegate void UdpBlobReceivedCallback(uint classification, byte[] data);

	/// <summary>
	/// Called when a remoting packet is received over UDP.
	/// </summary>
	public delegate void UdpRemotingPacketReceivedCallback(string applicationNamespaceUrl, object data);
}
