using Renci.SshNet.Common;

namespace Renci.SshNet{
	/// <summary>
	/// Represents an SSH session open to a remote host
	/// </summary>
	public class SshSession{

		/// <summary>
		/// Session to the remote host
		/// </summary>
		public Session	Session { get; private set; }

		/// <summary>
		/// The remote host's connection info
		/// </summary>
		public ConnectionInfo	ConnectionInfo { get; private set; }

		/// <param name="connectionInfo">A <see cref="ConnectionInfo"/> containing the host, port ... for the <see cref="SshSession"/></param>
		public SshSession(ConnectionInfo connectionInfo){

			this.ConnectionInfo = connectionInfo;
		}

		/// <summary>
		/// Opens the connection
		/// </summary>
		public void Connect(){

			// A session left open would otherwise stay connected once the property is replaced, so
			// it is closed first; one that was never created or already dropped is skipped.
			if(this.Session != null && this.Session.IsConnected){

				this.Session.Disconnect();
			}

			//	Create a new Session
			this.Session = new Session(this.ConnectionInfo);
			// The property is assigned before connecting, so if Connect throws, Session still
			// holds the new unconnected session.
			this.Session.Connect();
		}

		/// <summary>
		/// Closes the <see cref="SshSession"/>'s connection
		/// </summary>
		public void Disconnect(){

			// Calling before Connect, or twice, returns without doing anything.
			if(this.Session == null || !this.Session.IsConnected){

				return;
			}

			this.Session.Disconnect();
		}
	}
}
