/*
 * Lets an SSH command be driven as an ExpectNet spawnable. Init starts the command asynchronously,
 * and both ReadAsync and Read wait on that same async result for the whole output, so Init must
 * run before any read.
 */
using System;
using ExpectNet;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Threading.Tasks;

namespace Renci.SshNet {
	public class SshCommandSpawanble : ISpawnable, IDisposable
	{
		private SshCommand command;
		private CommandAsyncResult command_result;

		public SshCommandSpawanble (SshCommand command)
		{
			this.command = command;
		}

		public void Init()
		{
			command_result = command.BeginExecute() as CommandAsyncResult;
		}

		public void Write (string command)
		{
			// Input cannot be sent; the command's output can only be read.
			throw new NotSupportedException ();
		}

		public async Task<string> ReadAsync()
		{
			return await Task.Factory.FromAsync<string>(command_result, this.command.EndExecute);
		}

		public string Read (out bool completed)
		{
			// EndExecute waits for the command to finish and returns all its output at once.
			string result = this.command.EndExecute (command_result);

			completed = command_result.IsCompleted;

			return result;
		}

		private bool IsDisposed { get; set; }

		public void Dispose ()
		{
			Dispose (isDisposing: true);
			System.GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool isDisposing)
		{
			try {
				if (IsDisposed)
					return;

				if (isDisposing) {
					if(command != null)
					{
						command.Dispose();
						command = null;
					}
				 }
			} 
			finally {
				// Set in finally so that, even if disposing the command throws, later calls return
				// early.
				IsDisposed = true;
			}
		}
	}
}
