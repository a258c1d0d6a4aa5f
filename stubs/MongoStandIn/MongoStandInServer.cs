// Stand-in for MongoDB: a small in-process server speaking the subset of the MongoDB wire
// protocol that the DAL sends (OP_QUERY handshake, OP_MSG commands). It is not MongoDB itself.

using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStandIn
{
    /// <summary>
    /// Accepts TCP connections on the loopback address and answers each request message with one
    /// reply, running a separate task per connection. Each connection loop reads the 16-byte header
    /// for the message length, request id and opcode, then reads the body and passes both to
    /// Handle. Handle pulls the command out of an OP_QUERY or OP_MSG body and runs it on the one
    /// CommandHandler shared by all connections. It wraps the result as OP_REPLY or OP_MSG, with
    /// responseTo set to the request's id. Reply ids come from a counter incremented with
    /// Interlocked, since connections run concurrently.
    /// </summary>
    public sealed class MongoStandInServer : IDisposable
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private const int OpMsg = 2013;

        private readonly TcpListener _listener;
        private readonly CommandHandler _handler = new CommandHandler();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private int _lastRequestId;

        private MongoStandInServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public int Port { get; }

        // Listens on 127.0.0.1; port 0 picks any free port.
        public static MongoStandInServer Start(int port = 0)
        {
            return new MongoStandInServer(port);
        }

        // Stops listening; the open connections end as their pending reads are cancelled.
        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return; // the listener was stopped
                }
                client.NoDelay = true;
                _ = Task.Run(() => Serve(client));
            }
        }

        // Each connection is served on its own task; its messages are handled in order.
        private async Task Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[16];
                while (true)
                {
                    await stream.ReadExactlyAsync(header, _stop.Token);
                    int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    int requestId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                    int opCode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
                    byte[] body = new byte[length - 16];
                    await stream.ReadExactlyAsync(body, _stop.Token);
                    await stream.WriteAsync(Handle(opCode, requestId, body), _stop.Token);
                }
            }
            catch (Exception)
            {
                // the client went away or the server was stopped
            }
            finally
            {
                client.Close();
            }
        }

        private byte[] Handle(int opCode, int requestId, byte[] body)
        {
            if (opCode == OpQuery)
            {
                // The connection's first commands: flags, cstring full collection name,
                // numberToSkip, numberToReturn, then the command itself.
                int position = 4;
                ReadCString(body, ref position);
                BsonDocument result = _handler.Execute(ReadDocument(body, position + 8));
                return BuildMessage(OpReply, requestId, writer =>
                {
                    writer.Write(0);  // responseFlags
                    writer.Write(0L); // cursorID
                    writer.Write(0);  // startingFrom
                    writer.Write(1);  // numberReturned
                    writer.Write(result.ToBson());
                });
            }
            if (opCode == OpMsg)
            {
                // flagBits (always 0 from the DAL: no checksum, no moreToCome), then the sections.
                BsonDocument command = null;
                BsonDocument sequences = new BsonDocument();
                int position = 4;
                while (position < body.Length)
                {
                    byte kind = body[position++];
                    if (kind == 0)
                    {
                        command = ReadDocument(body, position);
                        position += BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(position));
                        continue;
                    }
                    // kind 1: size, identifier, documents; merged into the body under the identifier
                    int sectionEnd = position + BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(position));
                    position += 4;
                    string name = ReadCString(body, ref position);
                    BsonArray documents = new BsonArray();
                    while (position < sectionEnd)
                    {
                        documents.Add(ReadDocument(body, position));
                        position += BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(position));
                    }
                    sequences[name] = documents;
                }
                command.Merge(sequences, true);
                BsonDocument result = _handler.Execute(command);
                return BuildMessage(OpMsg, requestId, writer =>
                {
                    writer.Write(0);       // flagBits
                    writer.Write((byte)0); // section kind 0
                    writer.Write(result.ToBson());
                });
            }
            throw new NotSupportedException("unsupported opCode " + opCode);
        }

        private byte[] BuildMessage(int opCode, int responseTo, Action<BinaryWriter> writeBody)
        {
            using (MemoryStream buffer = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(buffer))
            {
                writer.Write(0); // messageLength, filled in below
                writer.Write(Interlocked.Increment(ref _lastRequestId));
                writer.Write(responseTo);
                writer.Write(opCode);
                writeBody(writer);
                writer.Flush();
                byte[] message = buffer.ToArray();
                BinaryPrimitives.WriteInt32LittleEndian(message, message.Length);
                return message;
            }
        }

        private static BsonDocument ReadDocument(byte[] buffer, int position)
        {
            int length = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(position));
            return BsonSerializer.Deserialize<BsonDocument>(buffer.AsSpan(position, length).ToArray());
        }

        private static string ReadCString(byte[] buffer, ref int position)
        {
            int start = position;
            while (buffer[position] != 0)
            {
                position++;
            }
            string value = Encoding.UTF8.GetString(buffer, start, position - start);
            position++;
            return value;
        }
    }
}
