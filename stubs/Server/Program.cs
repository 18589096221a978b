// Stand-in for the wash service's server, which can't be had here.
//   SOCKET <port>: listens on 127.0.0.1:<port>, prints what the client sends, and sends each line typed at it
//                  to the client as one message without the newline.
//   HTTP <port>:   prints each post to http://127.0.0.1:<port>/ and replies with the next line typed at it
//                  (empty when there is none).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace JalteRioServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "SOCKET" && args[0] != "HTTP"))
            {
                Console.Error.WriteLine("usage: JalteRioServer SOCKET|HTTP <port>");
                return 2;
            }
            int port = int.Parse(args[1]);
            if (args[0] == "SOCKET")
            {
                RunSocket(port);
            }
            else
            {
                RunHttp(port);
            }
            return 0;
        }

        static void RunSocket(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port + " (SOCKET)");
            NetworkStream current = null;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Console.WriteLine("Client connected");
                    NetworkStream stream = client.GetStream();
                    current = stream;
                    new Thread(() => Print(stream)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (current == null)
                {
                    Console.WriteLine("No client connected");
                    continue;
                }
                byte[] data = Encoding.UTF8.GetBytes(line);
                try
                {
                    current.Write(data, 0, data.Length);
                }
                catch (IOException e)
                {
                    Console.WriteLine("Unable to send: " + e.Message);
                }
            }
        }

        static void Print(NetworkStream stream)
        {
            byte[] data = new byte[8192];
            try
            {
                int bytes;
                while ((bytes = stream.Read(data, 0, data.Length)) > 0)
                {
                    Console.WriteLine("< " + Encoding.UTF8.GetString(data, 0, bytes));
                }
            }
            catch (IOException)
            {
            }
            Console.WriteLine("Client disconnected");
        }

        static void RunHttp(int port)
        {
            ConcurrentQueue<string> replies = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    replies.Enqueue(line);
                }
            }) { IsBackground = true }.Start();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ (HTTP)");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Console.WriteLine("< " + WebUtility.UrlDecode(body));
                string reply;
                if (!replies.TryDequeue(out reply))
                {
                    reply = "";
                }
                byte[] data = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
                if (reply != "")
                {
                    Console.WriteLine("> " + reply);
                }
            }
        }
    }
}
