// The library's example: prints Md5Alt's digest of a text, then runs a command on an SSH host
// through SshCommandSpawanble and prints what it returned.
// Usage: Example.exe <text> <host> <port> <user> <password> <command>
using System;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Security;

internal static class Program
{
    private static void Main(string[] args)
    {
        var digest = new Md5Alt().ComputeHash(Encoding.UTF8.GetBytes(args[0]));
        Console.WriteLine("MD5: " + BitConverter.ToString(digest).Replace("-", "").ToLowerInvariant());

        using (var client = new SshClient(args[1], int.Parse(args[2]), args[3], args[4]))
        {
            client.Connect();
            using (var spawnable = new SshCommandSpawanble(client.CreateCommand(args[5])))
            {
                spawnable.Init();
                Console.Write(spawnable.Read(out _));
            }
        }
    }
}
