// Stands in for SQL Server: one client's TDS conversation — pre-login (no encryption), LOGIN7 (any login is accepted),
// SQL batches, RPC requests, bulk loads (SqlBulkCopy, see BulkCopy.cs), transaction manager requests (BEGIN/COMMIT/ROLLBACK from SqlTransaction) and attention.
// A client that asks for MARS (MultipleActiveResultSets=True) gets it: after login its TDS packets travel in SMP
// (session multiplexing) packets, each SMP session a request stream of its own over the one database session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsConnection
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, BulkLoad = 0x07, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private const byte StatusResetConnection = 0x08, StatusResetConnectionSkipTran = 0x10;

        private static int spidCounter = 50;
        private readonly TcpClient client;
        private readonly Stream stream;
        private Stream output;
        private bool marsRequested, mars;
        private readonly Dictionary<ushort, MarsSession> marsSessions = new Dictionary<ushort, MarsSession>();
        private readonly Session session;
        private readonly Interpreter interpreter;
        private readonly BulkCopy bulkCopy;
        private int packetSize = 4096;

        public TdsConnection(TcpClient client)
        {
            this.client = client;
            this.client.NoDelay = true;
            this.stream = client.GetStream();
            this.output = this.stream;
            this.session = new Session(Interlocked.Increment(ref spidCounter));
            this.interpreter = new Interpreter(this.session);
            this.bulkCopy = new BulkCopy(this.session, this.interpreter);
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] message;
                while (!this.mars && this.ReadMessage(out type, out status, out message))
                {
                    if (!this.Handle(type, status, message))
                        break;
                }
                if (this.mars)
                    this.RunMars();
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SQL Server stand-in: connection " + this.session.Spid + " ended: " + e);
            }
            finally
            {
                if (this.session.Pg != null)
                    this.session.Pg.Dispose();
                this.client.Close();
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = this.stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        /// <summary>Reads packets up to end-of-message; returns the message type, the first packet's status and the payload.</summary>
        private bool ReadMessage(out byte type, out byte status, out byte[] message)
        {
            type = 0;
            status = 0;
            message = null;
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!this.ReadExactly(header, 8))
                    return false;
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!this.ReadExactly(body, body.Length))
                    return false;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                payload.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = payload.ToArray();
            return true;
        }

        private bool Handle(byte type, byte status, byte[] message)
        {
            TdsWriter writer = new TdsWriter();
            this.session.Writer = writer;
            switch (type)
            {
                case PreLogin:
                    this.marsRequested = ClientAsksForMars(message);
                    TdsWriter.SendPackets(this.output, 0x04, PreLoginResponse(this.marsRequested), this.packetSize, 0);
                    return true;
                case Login7:
                    return this.Login(message, writer);
                case Attention:
                    writer.Done(TdsWriter.TokenDone, TdsWriter.DoneAttention, 0, 0);
                    writer.Send(this.output, this.packetSize, this.session.Spid, 0);
                    return true;
            }
            try
            {
                if ((status & (StatusResetConnection | StatusResetConnectionSkipTran)) != 0)
                    this.session.Reset();
                BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                if (type != BulkLoad)
                    SkipAllHeaders(r);
                switch (type)
                {
                    case SqlBatch:
                        string batch = Encoding.Unicode.GetString(message, (int)r.BaseStream.Position, message.Length - (int)r.BaseStream.Position);
                        if (!this.bulkCopy.RunBatch(batch))
                            this.interpreter.RunBatch(batch);
                        break;
                    case BulkLoad:
                        this.bulkCopy.Load(r);
                        break;
                    case Rpc:
                        this.RunRpc(r);
                        break;
                    case TransactionManager:
                        this.TransactionRequest(r, writer);
                        break;
                    default:
                        throw new SqlError(8009, "The SQL Server stand-in does not handle TDS messages of type 0x" + type.ToString("X2") + ".");
                }
            }
            catch (SqlError e)
            {
                writer.Message(e, false, Session.ServerName);
                writer.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
            }
            catch (Exception e) when (!(e is IOException))
            {
                Console.Error.WriteLine("SQL Server stand-in: connection " + this.session.Spid + ": " + e);
                writer.Message(new SqlError(50000, "The SQL Server stand-in failed: " + e.Message), false, Session.ServerName);
                writer.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
            }
            writer.Send(this.output, this.packetSize, this.session.Spid, this.session.TranCount > 0 ? TdsWriter.DoneInTransaction : (ushort)0);
            return true;
        }

        private static void SkipAllHeaders(BinaryReader r)
        {
            if (r.BaseStream.Length < 4)
                return;
            int total = r.ReadInt32();
            if (total < 4 || total > r.BaseStream.Length)
            {
                // No ALL_HEADERS (an old TDS client): the text starts at the beginning.
                r.BaseStream.Position = 0;
                return;
            }
            r.BaseStream.Position = total;
        }

        private static byte[] PreLoginResponse(bool mars)
        {
            MemoryStream ms = new MemoryStream();
            byte[][] options =
            {
                new byte[] { 11, 0, 0x08, 0x34, 0, 0 },   // VERSION 11.0.2100
                new byte[] { 0x02 },                      // ENCRYPTION: not supported
                new byte[] { 0x00 },                      // INSTOPT
                new byte[0],                              // THREADID
                new byte[] { (byte)(mars ? 1 : 0) }       // MARS as the client asked
            };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(offset >> 8));
                ms.WriteByte((byte)offset);
                ms.WriteByte((byte)(options[i].Length >> 8));
                ms.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] o in options)
                ms.Write(o, 0, o.Length);
            return ms.ToArray();
        }

        /// <summary>The client's pre-login MARS option (token 4) is 1.</summary>
        private static bool ClientAsksForMars(byte[] m)
        {
            for (int i = 0; i + 4 < m.Length && m[i] != 0xFF; i += 5)
            {
                int offset = (m[i + 1] << 8) | m[i + 2];
                if (m[i] == 0x04 && offset < m.Length)
                    return m[offset] == 1;
            }
            return false;
        }

        private class MarsSession
        {
            public readonly MemoryStream Pending = new MemoryStream();
            public uint Sent;
            public uint Received;
        }

        /// <summary>
        /// Reads SMP packets (16-byte header: 0x53, flags SYN 1 / ACK 2 / FIN 4 / DATA 8, session id, length,
        /// sequence number, window), gathers each session's TDS packets to a whole message, answers it in DATA packets
        /// of that session, and keeps the client's send window open.
        /// </summary>
        private void RunMars()
        {
            byte[] header = new byte[16];
            while (this.ReadExactly(header, 16))
            {
                if (header[0] != 0x53)
                    throw new InvalidDataException("SMP packet expected.");
                byte flags = header[1];
                ushort sid = BitConverter.ToUInt16(header, 2);
                byte[] body = new byte[BitConverter.ToInt32(header, 4) - 16];
                if (!this.ReadExactly(body, body.Length))
                    return;
                MarsSession m;
                if (!this.marsSessions.TryGetValue(sid, out m))
                    this.marsSessions[sid] = m = new MarsSession();
                if ((flags & 0x04) != 0)
                {
                    this.marsSessions.Remove(sid);
                    continue;
                }
                if ((flags & 0x08) == 0)
                    continue;
                m.Received = BitConverter.ToUInt32(header, 8);
                m.Pending.Write(body, 0, body.Length);
                byte[] pending = m.Pending.ToArray();
                int end = 0;
                bool complete = false;
                while (end + 8 <= pending.Length && end + ((pending[end + 2] << 8) | pending[end + 3]) <= pending.Length)
                {
                    complete = (pending[end + 1] & 0x01) != 0;
                    end += (pending[end + 2] << 8) | pending[end + 3];
                    if (complete)
                        break;
                }
                if (!complete)
                {
                    this.SendSmp(0x02, sid, m, null, 0, 0);
                    continue;
                }
                byte type = pending[0], status = pending[1];
                MemoryStream message = new MemoryStream();
                for (int at = 0; at < end; at += (pending[at + 2] << 8) | pending[at + 3])
                    message.Write(pending, at + 8, ((pending[at + 2] << 8) | pending[at + 3]) - 8);
                m.Pending.SetLength(0);
                m.Pending.Write(pending, end, pending.Length - end);

                MemoryStream answer = new MemoryStream();
                this.output = answer;
                bool go = this.Handle(type, status, message.ToArray());
                this.output = this.stream;
                byte[] tds = answer.ToArray();
                for (int at = 0; at < tds.Length; at += (tds[at + 2] << 8) | tds[at + 3])
                    this.SendSmp(0x08, sid, m, tds, at, (tds[at + 2] << 8) | tds[at + 3]);
                this.stream.Flush();
                if (!go)
                    return;
            }
        }

        private void SendSmp(byte flags, ushort sid, MarsSession m, byte[] data, int offset, int count)
        {
            byte[] header = new byte[16];
            header[0] = 0x53;
            header[1] = flags;
            BitConverter.GetBytes(sid).CopyTo(header, 2);
            BitConverter.GetBytes(16 + count).CopyTo(header, 4);
            BitConverter.GetBytes(flags == 0x08 ? ++m.Sent : m.Sent).CopyTo(header, 8);
            BitConverter.GetBytes(m.Received + 16).CopyTo(header, 12);
            this.stream.Write(header, 0, 16);
            if (count > 0)
                this.stream.Write(data, offset, count);
            if (flags != 0x08)
                this.stream.Flush();
        }

        private static string LoginString(byte[] m, int offsetAt)
        {
            int offset = BitConverter.ToUInt16(m, offsetAt);
            int chars = BitConverter.ToUInt16(m, offsetAt + 2);
            return chars == 0 ? string.Empty : Encoding.Unicode.GetString(m, offset, chars * 2);
        }

        private bool Login(byte[] m, TdsWriter writer)
        {
            int requested = BitConverter.ToInt32(m, 8);
            if (requested >= 512 && requested <= 32767)
                this.packetSize = requested;
            string user = LoginString(m, 40);
            string database = LoginString(m, 68);
            bool extension = (m[27] & 0x10) != 0;
            try
            {
                this.session.Login = user;
                this.session.Connect(database);
                this.session.LoginDatabase = this.session.Database;
            }
            catch (SqlError e)
            {
                writer.Message(e, false, Session.ServerName);
                writer.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                writer.Send(this.output, this.packetSize, this.session.Spid, 0);
                return false;
            }
            catch (Exception e)
            {
                writer.Message(new SqlError(18456, "Login failed for user '" + user + "'. The SQL Server stand-in could not reach PostgreSQL: " + e.Message, 14, 1), false, Session.ServerName);
                writer.Done(TdsWriter.TokenDone, TdsWriter.DoneError, 0, 0);
                writer.Send(this.output, this.packetSize, this.session.Spid, 0);
                return false;
            }
            writer.EnvChange(1, this.session.Database, "master");
            writer.Message(new SqlError(5701, "Changed database context to '" + this.session.Database + "'.", 0, 2), true, Session.ServerName);
            // The language is always us_english, whatever language the LOGIN7 record asked for.
            // SQL Server sets the language the login requests.
            writer.EnvChange(2, "us_english", string.Empty);
            writer.Message(new SqlError(5703, "Changed language setting to us_english.", 0, 1), true, Session.ServerName);
            // The collation change carries no collation bytes. SQL Server sends the database's
            // five-byte collation, which clients use to decode varchar data.
            writer.EnvChangeBinary(7, TdsType.Collation, new byte[0]);
            writer.EnvChange(4, this.packetSize.ToString(), this.packetSize.ToString());
            writer.LoginAck("Microsoft SQL Server", 11, 0, 2100);
            if (extension)
                writer.Raw(new byte[] { 0xAE, 0xFF });
            writer.Done(TdsWriter.TokenDone, 0, 0, 0);
            writer.Send(this.output, this.packetSize, this.session.Spid, 0);
            this.mars = this.marsRequested;
            return true;
        }

        private static string ReadBVarChar(BinaryReader r)
        {
            int n = r.ReadByte();
            return Encoding.Unicode.GetString(r.ReadBytes(n * 2));
        }

        private void RunRpc(BinaryReader r)
        {
            Stream s = r.BaseStream;
            while (s.Position < s.Length)
            {
                string name;
                int nameLength = r.ReadUInt16();
                if (nameLength == 0xFFFF)
                {
                    int procId = r.ReadUInt16();
                    if (procId != 10)
                        throw new SqlError(8009, "The SQL Server stand-in supports only sp_executesql among the special RPCs (got id " + procId + ").");
                    name = "sp_executesql";
                }
                else
                    name = Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
                // The option flags (with recompile, no metadata, reuse metadata) are read and
                // ignored. SQL Server honors them, for instance by leaving out column metadata
                // when no-metadata is set.
                r.ReadUInt16();
                List<RpcParameter> parameters = new List<RpcParameter>();
                while (s.Position < s.Length)
                {
                    int next = s.ReadByte();
                    if (next == 0xFF || next == 0x80)
                        break;
                    s.Position--;
                    RpcParameter p = new RpcParameter();
                    p.Name = ReadBVarChar(r);
                    byte flags = r.ReadByte();
                    p.Output = (flags & 0x01) != 0;
                    p.IsDefault = (flags & 0x02) != 0;
                    p.Type = TdsType.ReadInfo(r);
                    p.Value = p.Type.ReadValue(r);
                    parameters.Add(p);
                }
                this.interpreter.RunRpc(name, parameters);
            }
        }

        private void TransactionRequest(BinaryReader r, TdsWriter writer)
        {
            int request = r.ReadUInt16();
            switch (request)
            {
                case 5:
                    // The isolation level and transaction name that follow the request type are
                    // never read, so the session keeps its own isolation level. SQL Server applies
                    // the level the begin request carries.
                    this.session.Begin();
                    break;
                case 7:
                    this.session.Commit();
                    if (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        ReadBVarChar(r);
                        if (r.BaseStream.Position < r.BaseStream.Length && (r.ReadByte() & 0x01) != 0)
                            this.session.Begin();
                    }
                    break;
                case 8:
                    this.session.Rollback();
                    if (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        // The savepoint name is read and dropped, so a rollback to a savepoint
                        // undoes the whole transaction. SQL Server rolls back only as far as the
                        // named savepoint.
                        ReadBVarChar(r);
                        if (r.BaseStream.Position < r.BaseStream.Length && (r.ReadByte() & 0x01) != 0)
                            this.session.Begin();
                    }
                    break;
                case 9:
                    // A save request is acknowledged without any savepoint being made. SQL Server
                    // records the named savepoint.
                    break;
                default:
                    throw new SqlError(8009, "The SQL Server stand-in does not support distributed transactions.");
            }
            // Begin, commit and rollback are answered by this DONE token alone. SQL Server also
            // sends an ENVCHANGE carrying the transaction descriptor, which clients quote in the
            // ALL_HEADERS of later requests.
            writer.Done(TdsWriter.TokenDone, 0, 0, 0);
        }
    }
}
