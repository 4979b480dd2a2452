/*
 * Runs the cache server from the console. It builds the listener, starts it, then blocks until
 * Ctrl+C or the end of standard input, and finally stops the listener.
 */
using System;
using System.Threading;
using HeyCacher.TcpServer;

namespace HeyCacher.Server
{
    /// <summary>
    /// 网络缓存服务：按HeyCacher.config的TcpCacheServer节启动SocketListener（可用第一个参数指定端口），
    /// Ctrl+C或输入结束时停止
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            SocketListener listener = new SocketListener();
            if (args.Length > 0)
            {
                // A port argument rebuilds the listener with the configured address, thread count,
                // encoding and serialization, changing only the port; a non-numeric argument makes
                // int.Parse throw.
                listener = new SocketListener(listener.ListenerPoint.Address.ToString(), int.Parse(args[0]), listener.ListenerThreadNum, listener.Encoding, listener.XmlSerialize);
            }

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                // Cancelling the default termination lets Main go on to call listener.Stop.
                e.Cancel = true;
                stop.Set();
            };
            Thread input = new Thread(delegate()
            {
                while (Console.In.ReadLine() != null) { }
                stop.Set();
            });
            input.IsBackground = true;
            input.Start();

            listener.Start();
            Console.WriteLine("HeyCacher server listening on " + listener.ListenerPoint + ", Ctrl+C to stop");
            stop.WaitOne();
            listener.Stop();
        }
    }
}
