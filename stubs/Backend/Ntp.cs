// Stands in for the vendor backend's time source: the NTP server (pool.ntp.org:123) the app asks.
// Answers each 48-byte client query on UDP with a server reply carrying the current UTC time.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Backend
{
    public static class NtpResponder
    {
        static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Binds 127.0.0.1:port (0 = any free port) and returns the bound port.</summary>
        public static int Start(int port, CancellationToken stop)
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            var bound = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    UdpReceiveResult query;
                    try { query = await udp.ReceiveAsync(stop); }
                    catch (OperationCanceledException) { break; }
                    catch (SocketException) { continue; }
                    if (query.Buffer.Length < 48) continue;

                    var received = DateTime.UtcNow;
                    var reply = new byte[48];
                    int version = (query.Buffer[0] >> 3) & 0x7;
                    reply[0] = (byte)((version << 3) | 4);   // LI 0, client's version, mode 4 (server)
                    reply[1] = 1;                             // stratum 1
                    reply[2] = query.Buffer[2];               // poll interval
                    reply[3] = unchecked((byte)-20);          // precision ~1 µs
                    reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
                    WriteTimestamp(reply, 16, received);                  // reference
                    Array.Copy(query.Buffer, 40, reply, 24, 8);            // originate = client's transmit
                    WriteTimestamp(reply, 32, received);                  // receive
                    var transmit = DateTime.UtcNow;
                    WriteTimestamp(reply, 40, transmit);                  // transmit
                    await udp.SendAsync(reply, query.RemoteEndPoint);
                    Console.WriteLine($"[backend] NTP query from {query.RemoteEndPoint} -> {transmit:O}");
                }
                udp.Dispose();
            });
            return bound;
        }

        static void WriteTimestamp(byte[] buffer, int offset, DateTime utc)
        {
            var ticks = (utc - Epoch).Ticks;
            ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            ulong fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                buffer[offset + i] = (byte)(seconds >> (24 - 8 * i));
                buffer[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
            }
        }
    }
}
