// Stand-in for the ExpectNet package (not served here): its ISpawnable interface, with the members
// that SshCommandSpawanble implements.
using System.Threading.Tasks;

namespace ExpectNet
{
    /// <summary>
    /// A process or command whose output an expect session reads.
    /// </summary>
    public interface ISpawnable
    {
        void Init();
        void Write(string command);
        string Read(out bool completed);
        Task<string> ReadAsync();
    }
}
