/*
 * Runs a minimal SMTP server on the loopback interface for tests. A background thread accepts one
 * connection at a time. Serve answers each command with a fixed reply and collects the text
 * between DATA and the lone "." line into Messages. Dispose stops the listener, which makes the
 * blocked accept throw and ends the thread.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SpeechService.Tests.Configuration
{
    /// <summary>
    /// A bare SMTP sink on 127.0.0.1 keeping each message's raw text (netDumbster drops the
    /// connection on the multipart mails Mono's SmtpClient writes for attachments).
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        readonly TcpListener listener;
        /// <summary>
        /// Filled from the accept thread; tests can drain it at the same time. Each entry is the
        /// message lines joined with CRLF, without the terminating dot.
        /// </summary>
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        public SmtpSink(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // Marked as a background thread, so a sink that is never disposed does not keep the
            // test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Connections are served one after another on this thread, so a second
                        // client waits until the first sends QUIT or disconnects.
                        Serve(listener.AcceptTcpClient());
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 sink");
                // Reading stops at QUIT or at end of stream. Every other command, such as HELO,
                // MAIL or RCPT, simply gets "250 ok".
                for (string line = reader.ReadLine(); line != null && !line.StartsWith("QUIT"); line = reader.ReadLine())
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        var message = new StringBuilder();
                        // Collects every line up to the lone "." that ends the message body.
                        for (string data = reader.ReadLine(); data != "."; data = reader.ReadLine())
                        {
                            message.Append(data).Append("\r\n");
                        }
                        Messages.Enqueue(message.ToString());
                    }
                    // After a DATA block, this same reply acknowledges the stored message.
                    writer.WriteLine("250 ok");
                }
                writer.WriteLine("221 bye");
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
