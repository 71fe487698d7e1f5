// Stand-in for the speller (a brain-computer interface and its EEG device):
// sends each argument as a serialized BoardItem to the relay on UDP 127.0.0.1:1000.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Speller
{
    static class Program
    {
        static void Main(string[] args)
        {
            UdpClient sender = new UdpClient();
            foreach (string name in args)
            {
                MemoryStream ms = new MemoryStream();
                new BinaryFormatter().Serialize(ms, new Intendix.Board.BoardItem(name));
                sender.Send(ms.ToArray(), (int)ms.Length, "127.0.0.1", 1000);
                Console.WriteLine("Sent item '{0}' to 127.0.0.1:1000", name);
                Thread.Sleep(500);
            }
        }
    }
}
