/*
 * Carries one line of text per message over a named pipe: the interface sets the calls, and the
 * client class wraps a two-way pipe to the given server and pipe name. Connect, then Write and
 * Read, then Close or Dispose.
 */
using System;
using System.IO;
using System.IO.Pipes;
using Tvsu.Service.Common.InterProcessComm;

namespace Tvsu.Service.Common.InterProcessComm
{
    /// <summary>
    /// A connection that carries one line per Write and per Read.
    /// </summary>
    public interface IInterProcessConnection : IDisposable
    {
        void Connect();

        void Write(string text);

        string Read();

        void Close();
    }
}

namespace Tvsu.Service.Common.NamedPipes
{
    /// <summary>
    /// The client end of a named pipe, such as SUService's "SUPipeServer".
    /// </summary>
    public sealed class ClientPipeConnection : IInterProcessConnection
    {
        private readonly NamedPipeClientStream pipe;
        private StreamReader reader;
        private StreamWriter writer;

        public ClientPipeConnection(string pipeName, string server)
        {
            pipe = new NamedPipeClientStream(server, pipeName, PipeDirection.InOut);
        }

        public void Connect()
        {
            // Connect must come first, since the reader and writer exist only after it; Write or
            // Read before it fails on a null field.
            pipe.Connect();
            reader = new StreamReader(pipe);
            writer = new StreamWriter(pipe);
        }

        public void Write(string text)
        {
            // Flush sends the line before the call returns instead of leaving it in the writer's
            // buffer.
            writer.WriteLine(text);
            writer.Flush();
        }

        public string Read()
        {
            // Returns null once the pipe's stream has ended.
            return reader.ReadLine();
        }

        public void Close()
        {
            pipe.Close();
        }

        public void Dispose()
        {
            pipe.Dispose();
        }
    }
}
