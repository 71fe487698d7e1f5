/*
 * Tests the UDP relay. One test runs the program's entry point on a background thread, sends a
 * serialized BoardItem to port 1000, and expects the item's name as ASCII bytes on port 2000.
 * Another expects ReceiveItem to return null for payloads that are not BoardItems and for an
 * invalid port. SendUntil resends data until the pending receive finishes.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Intendix.Board;
using TelloUnicornHybridBlackSpeller;
using Xunit;

public class RelayTests
{
    [System.Serializable]
    class NotABoardItem
    {
        /// <summary>
        /// Done sets this when an instance finishes deserializing, and the second test asserts it
        /// stays false.
        /// </summary>
        public static bool Built;
        [OnDeserialized] void Done(StreamingContext context) { Built = true; }
    }

    static byte[] Serialize(object o)
    {
        MemoryStream ms = new MemoryStream();
        new BinaryFormatter().Serialize(ms, o);
        return ms.ToArray();
    }

    // Sends data to port until receive has completed, since the receiver binds its socket late.
    static T SendUntil<T>(Task<T> receive, byte[] data, int port)
    {
        using UdpClient sender = new UdpClient();
        // Sends at most 50 times, 200 ms apart, which is about 10 seconds before Result is read.
        for (int i = 0; i < 50 && !receive.Wait(200); i++)
            sender.Send(data, data.Length, "127.0.0.1", port);
        return receive.Result;
    }

    [Fact]
    public void RelaysItemNameFromPort1000To2000()
    {
        using UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2000));
        // A background thread does not keep the test process alive after the test ends.
        new Thread(() => typeof(Program).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true }.Start();
        Task<UdpReceiveResult> forwarded = listener.ReceiveAsync();
        Assert.Equal("LEFT", Encoding.ASCII.GetString(SendUntil(forwarded, Serialize(new BoardItem("LEFT")), 1000).Buffer));
    }

    [Fact]
    public void ReceiveItemReturnsNullOnBadDataOrPort()
    {
        // Three bad payloads: raw bytes, a serialized string, and a serializable type other than
        // BoardItem.
        foreach (byte[] data in new[] { new byte[] { 1, 2, 3 }, Serialize("LEFT"), Serialize(new NotABoardItem()) })
            Assert.Null(SendUntil(Task.Run(() => Program.ReceiveItem(IPAddress.Loopback, 1001)), data, 1001));
        Assert.False(NotABoardItem.Built);
        // 70000 is above 65535, the highest UDP port.
        Assert.Null(Program.ReceiveItem(IPAddress.Loopback, 70000));
    }
}
