using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TelloUnicornHybridBlackSpeller
{
    static class Program
    {
        /// <summary>
        /// There is no exit condition. Each iteration blocks inside ReceiveItem until a datagram
        /// arrives.
        /// </summary>
        static void Main()
        {
            IPAddress ipAddress = IPAddress.Parse("127.0.0.1");
            int portNumber = 1000;
            while (true)
            {
                Intendix.Board.BoardItem item = ReceiveItem(ipAddress, portNumber);
                if (item != null)
                {
                    Console.WriteLine("Item '{0}' received.", item.Name);

                    /* wird weitergeleitet an Unicron */
                    using UdpClient sender = new UdpClient();
                    // Encoding.ASCII replaces characters outside 0–127 with '?', so a name like
                    // "Höhe" is sent as "H?he".
                    byte[] buffer = Encoding.ASCII.GetBytes(item.Name);
                    try
                    {
                        Console.WriteLine("Forwarding message to 127.0.0.1:2000");
                        // A send failure is only logged, and the loop then goes on to wait for the
                        // next item.
                        sender.Send(buffer, buffer.Length, "127.0.0.1", 2000);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }

            }
        }
        /// <summary>
        /// Returns null whenever one of the caught exceptions occurs, so a bad datagram or socket
        /// error is logged and does not end Main's loop.
        /// </summary>
        public static Intendix.Board.BoardItem ReceiveItem(IPAddress ipAddress, int portNumber)
        {
            Intendix.Board.BoardItem receivedItem = null;
            UdpClient server = null;
            try
            {
                IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, portNumber);
                server = new UdpClient(ipEndPoint);
                server.EnableBroadcast = true;

                //The serialized item is wrapped in a MemoryStream.
                byte[] recData = server.Receive(ref ipEndPoint);
                // Receive has already overwritten ipEndPoint with the sender's address. The whole
                // datagram is the serialized object.
                MemoryStream ms = new MemoryStream(recData);
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder must be set before Deserialize, or the payload could name any
                // serializable type.
                formatter.Binder = new BoardItemBinder();
                ms.Position = 0;
                receivedItem = (Intendix.Board.BoardItem)formatter.Deserialize(ms);
            }
            catch (InvalidCastException ice)
            {
                Console.WriteLine("Received data didn't contain a valid BoardItem.\n{0}", ice.ToString());
            }
            catch (SerializationException serex)
            {
                Console.WriteLine("Received data didn't contain a valid BoardItem.\n{0}", serex.ToString());
            }
            catch (ArgumentOutOfRangeException arex)
            {
                Console.WriteLine("Invalid port number specified.\n{0}", arex.ToString());
            }
            catch (SocketException sex)
            {
                Console.WriteLine("An error occured accessing the underlying socket.\n{0} ", sex.ToString());
            }
            catch (ObjectDisposedException oex)
            {
                Console.WriteLine("The underlying socket has been closed.\n{0}", oex.ToString());
            }
            finally
            {
                try
                {
                    // Closing the socket frees port 1000, so the next call can bind it again.
                    if (server != null) server.Close();
                }
                catch (SocketException sex)
                {
                    Console.WriteLine("An error occured accessing the underlying socket.\n{0}", sex.ToString());
                }
            }

            return receivedItem;
        }

    }

    // Lets the formatter build a BoardItem and no other type from the received bytes.
    class BoardItemBinder : SerializationBinder
    {
        /// <summary>
        /// The assembly name is ignored. Only the full type name has to match BoardItem.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName != typeof(Intendix.Board.BoardItem).FullName)
                throw new SerializationException(String.Format("Type '{0}' is not a BoardItem.", typeName));
            return typeof(Intendix.Board.BoardItem);
        }
    }
}
