using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using Serilog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Repositories
{
    public class NtpRepository : INtpRepository
    {
        /// <summary>
        /// Queries pool.ntp.org:123 (or the host:port in IXVANIX_NTP) over UDP and returns the
        /// server's transmit time converted to local time. Socket errors are logged and rethrown.
        /// </summary>
        public async Task<DateTimeOffset> GetNtpTime()
        {
            var server = (Environment.GetEnvironmentVariable("IXVANIX_NTP") ?? "pool.ntp.org:123").Split(':');
            // NTP message size (RFC 2030)
            var ntpData = new byte[48];

            //Setting the Leap Indicator, Version Number and Mode values
            ntpData[0] = 0x23; // LI = 0 (no warning), VN = 4, Mode = 3 (Client Mode)

            // Uses the first resolved address only, and the DNS lookup is blocking, so it runs on
            // the thread pool.
            var remoteHost = await Task.Run(() => Dns.GetHostAddresses(server[0])[0]);

            var remoteEP = new IPEndPoint(remoteHost, int.Parse(server[1]));
            ////The UDP port number assigned to NTP is 123
            using (var socket = new Socket(remoteEP.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                // This timeout applies to synchronous Receive; the wait for the reply below uses
                // it too.
                socket.ReceiveTimeout = 3000;
                try
                {
                    //Stops code hang if NTP is blocked
                    await socket.ConnectAsync(remoteEP);
                    var sendArray = new ArraySegment<byte>(ntpData);
                    await socket.SendAsync(sendArray, SocketFlags.None);

                    // The reply overwrites the request buffer in place, so ntpData holds the
                    // server's answer after this.
                    var receiveTask = socket.ReceiveAsync(sendArray, SocketFlags.None);
                    if (await Task.WhenAny(receiveTask, Task.Delay(socket.ReceiveTimeout)) != receiveTask)
                    {
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                    await receiveTask;

                }
                catch (SocketException sEx)
                {
                    Log.Error(sEx, "Error getting NTP time");

                    throw;
                }
                finally
                {
                    socket.Close();
                }
            }

            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;

            //Get the seconds part
            ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);
            //Get the seconds fraction
            ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

            //Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // Fraction scaled to ms: 0x80000000 gives 500. Example: int 3900000000 s gives
            // 3900000000000 ms.
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            //**UTC** time
            var networkDateTime = (new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.FromMilliseconds(0))).AddMilliseconds((long)milliseconds);

            return networkDateTime.ToLocalTime();
        }

        /// <summary>
        /// Reverses the 4 bytes of a 32-bit value, for example 0x01020304 becomes 0x04030201.
        /// Assumes a little-endian host.
        /// </summary>
        private uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
