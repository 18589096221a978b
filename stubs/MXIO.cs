// Stand-in for Moxa's MXIO .NET library (MOXA_CSharp_MXIO.MXIO_CS) and its link to an ioLogik E1200.
// No ioLogik can be had here, so an ioLogik is any TCP peer that speaks plain text lines ("\n" ended):
//   device side -> client: the DI word as a decimal number (bit n = channel n)
//   client -> device side: DO <start> <count> <value>    (on E1K_DO_Writes, as the caller gave them)
// Calls return 0 for success, 2001 for a time-out and 4002 for a bad handle.
// Only the members that the JalteRio Client calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MOXA_CSharp_MXIO
{
    public class MXIO_CS
    {
        private const int Success = 0;
        private const int TimeOut = 2001;
        private const int BadHandle = 4002;

        private static readonly Dictionary<int, IoLogikLink> links = new Dictionary<int, IoLogikLink>();
        private static int lastHandle = 0;

        public static int MXEIO_Init()
        {
            return Success;
        }

        public static void MXEIO_Exit()
        {
            lock (links)
            {
                foreach (IoLogikLink link in links.Values)
                {
                    link.client.Close();
                }
                links.Clear();
            }
        }

        public static int MXEIO_E1K_Connect(byte[] ipAddress, ushort port, uint timeout, int[] handle, byte[] password)
        {
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(Encoding.UTF8.GetString(ipAddress).TrimEnd('\0'), port).Wait((int)timeout))
                {
                    client.Close();
                    return TimeOut;
                }
            }
            catch (AggregateException)
            {
                client.Close();
                return TimeOut;
            }

            IoLogikLink link = new IoLogikLink(client);
            lock (links)
            {
                lastHandle++;
                links.Add(lastHandle, link);
                handle[0] = lastHandle;
            }
            new Thread(link.ReadWords) { IsBackground = true }.Start();
            return Success;
        }

        public static int E1K_DI_Reads(int handle, byte start, byte count, uint[] buffer)
        {
            IoLogikLink link = Find(handle);
            if (link == null)
            {
                return BadHandle;
            }
            if (link.closed)
            {
                return TimeOut;
            }
            uint mask = count >= 32 ? uint.MaxValue : ((uint)1 << count) - 1;
            buffer[0] = (link.lastWord >> start) & mask;
            return Success;
        }

        public static int E1K_DO_Writes(int handle, byte start, byte count, uint value)
        {
            IoLogikLink link = Find(handle);
            if (link == null)
            {
                return BadHandle;
            }
            try
            {
                byte[] data = Encoding.UTF8.GetBytes("DO " + start + " " + count + " " + value + "\n");
                link.client.GetStream().Write(data, 0, data.Length);
                return Success;
            }
            catch (Exception)
            {
                return TimeOut;
            }
        }

        private static IoLogikLink Find(int handle)
        {
            lock (links)
            {
                IoLogikLink link;
                links.TryGetValue(handle, out link);
                return link;
            }
        }

        private class IoLogikLink
        {
            public readonly TcpClient client;
            public volatile bool closed;
            public uint lastWord;

            public IoLogikLink(TcpClient client)
            {
                this.client = client;
            }

            public void ReadWords()
            {
                try
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        uint word;
                        if (uint.TryParse(line.Trim(), out word))
                        {
                            lastWord = word;
                        }
                    }
                }
                catch (Exception)
                {
                    // The link is gone: the same as a closed one
                }
                closed = true;
            }
        }
    }
}
