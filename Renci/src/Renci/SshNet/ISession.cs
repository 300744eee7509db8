using System.Net.Sockets;

namespace Renci.SshNet
{
	/// <summary>
	/// Callback invoked with the socket of an established connection.
	/// </summary>
	public delegate void SessionConnectCallback(Socket socket);
}
