// Stands in for SQL Server: builds the token stream of one TDS response (COLMETADATA, ROW, DONE, ERROR, INFO, ENVCHANGE,
// LOGINACK, RETURNSTATUS, RETURNVALUE) and sends it in packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public class Column
    {
        public string Name;
        public TdsType Type;
        /// <summary>COLMETADATA flags: nullable and updateable; 0x10 marks an identity column.</summary>
        public ushort Flags = 0x0009;
    }

    public class TdsWriter
    {
        public const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneInTransaction = 0x04, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5, CmdExecute = 0xE0;

        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter w;
        private long lastDoneStatus = -1;

        public TdsWriter()
        {
            this.w = new BinaryWriter(this.buffer, Encoding.Unicode);
        }

        public bool HasError { get; private set; }

        private void BVarChar(string s)
        {
            s = s ?? string.Empty;
            if (s.Length > 255)
                s = s.Substring(0, 255);
            this.w.Write((byte)s.Length);
            this.w.Write(Encoding.Unicode.GetBytes(s));
        }

        private void UsVarChar(string s)
        {
            s = s ?? string.Empty;
            if (s.Length > 65535)
                s = s.Substring(0, 65535);
            this.w.Write((ushort)s.Length);
            this.w.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>Writes a token whose body is preceded by its 2-byte length.</summary>
        private void LengthToken(byte token, Action<BinaryWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter b = new BinaryWriter(ms, Encoding.Unicode);
            body(b);
            b.Flush();
            this.w.Write(token);
            this.w.Write((ushort)ms.Length);
            this.w.Write(ms.ToArray());
        }

        private static void BVarChar(BinaryWriter b, string s)
        {
            s = s ?? string.Empty;
            b.Write((byte)s.Length);
            b.Write(Encoding.Unicode.GetBytes(s));
        }

        public void ColumnMetadata(IList<Column> columns)
        {
            this.w.Write((byte)0x81);
            this.w.Write((ushort)columns.Count);
            foreach (Column c in columns)
            {
                this.w.Write(0u);
                this.w.Write(c.Flags);
                c.Type.WriteInfo(this.w);
                this.BVarChar(c.Name);
            }
        }

        public void Row(IList<Column> columns, object[] values)
        {
            this.w.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++)
                columns[i].Type.WriteValue(this.w, values[i]);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            this.w.Write(token);
            this.lastDoneStatus = this.buffer.Position;
            this.w.Write((ushort)(status | DoneMore));
            this.w.Write(command);
            this.w.Write(count);
        }

        public void Message(SqlError e, bool info, string serverName)
        {
            if (!info)
                this.HasError = true;
            this.LengthToken(info ? (byte)0xAB : (byte)0xAA, b =>
            {
                b.Write(e.Number);
                b.Write(e.State);
                b.Write(e.Class);
                string msg = e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message;
                b.Write((ushort)msg.Length);
                b.Write(Encoding.Unicode.GetBytes(msg));
                BVarChar(b, serverName);
                BVarChar(b, e.Procedure);
                b.Write(e.LineNumber);
            });
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            this.LengthToken(0xE3, b =>
            {
                b.Write(type);
                BVarChar(b, newValue);
                BVarChar(b, oldValue);
            });
        }

        public void EnvChangeBinary(byte type, byte[] newValue, byte[] oldValue)
        {
            this.LengthToken(0xE3, b =>
            {
                b.Write(type);
                b.Write((byte)newValue.Length);
                b.Write(newValue);
                b.Write((byte)oldValue.Length);
                b.Write(oldValue);
            });
        }

        public void LoginAck(string programName, byte major, byte minor, ushort build)
        {
            this.LengthToken(0xAD, b =>
            {
                b.Write((byte)1);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(b, programName);
                b.Write(major);
                b.Write(minor);
                b.Write((byte)(build >> 8));
                b.Write((byte)build);
            });
        }

        public void ReturnStatus(int value)
        {
            this.w.Write((byte)0x79);
            this.w.Write(value);
        }

        public void ReturnValue(ushort ordinal, string name, TdsType type, object value)
        {
            this.w.Write((byte)0xAC);
            this.w.Write(ordinal);
            this.BVarChar(name);
            this.w.Write((byte)0x01);
            this.w.Write(0u);
            this.w.Write((ushort)0x0009);
            type.WriteInfo(this.w);
            type.WriteValue(this.w, value);
        }

        /// <summary>Raw bytes (pre-login response).</summary>
        public void Raw(byte[] data)
        {
            this.w.Write(data);
        }

        /// <summary>Clears the MORE bit of the last DONE (adding a final DONE when there is none) and sends the response.</summary>
        public void Send(Stream stream, int packetSize, int spid, ushort extraStatus)
        {
            this.w.Flush();
            // A response ends with a DONE token; one is added when none was written, or when tokens (a COMMIT's
            // ENVCHANGE) follow the last one.
            if (this.lastDoneStatus < 0 || this.buffer.Position > this.lastDoneStatus + 12)
                this.Done(TokenDone, 0, 0, 0);
            this.w.Flush();
            byte[] data = this.buffer.ToArray();
            ushort status = BitConverter.ToUInt16(data, (int)this.lastDoneStatus);
            // DONE_ERROR goes on the final DONE whenever any ERROR token was written, wherever
            // that error came in the batch; SQL Server sets it on the DONE of the statement that
            // failed.
            status = (ushort)((status & ~DoneMore) | extraStatus | (this.HasError ? DoneError : 0));
            data[this.lastDoneStatus] = (byte)status;
            data[this.lastDoneStatus + 1] = (byte)(status >> 8);
            // The whole response is built in memory and only goes out here, in one write, whereas
            // SQL Server sends packets as its results are produced.
            SendPackets(stream, 0x04, data, packetSize, spid);
        }

        public static void SendPackets(Stream stream, byte type, byte[] data, int packetSize, int spid)
        {
            int payload = packetSize - 8;
            int offset = 0;
            byte id = 1;
            MemoryStream all = new MemoryStream();
            do
            {
                int n = Math.Min(payload, data.Length - offset);
                bool last = offset + n >= data.Length;
                int length = n + 8;
                all.WriteByte(type);
                all.WriteByte((byte)(last ? 1 : 0));
                all.WriteByte((byte)(length >> 8));
                all.WriteByte((byte)length);
                all.WriteByte((byte)(spid >> 8));
                all.WriteByte((byte)spid);
                all.WriteByte(id++);
                all.WriteByte(0);
                all.Write(data, offset, n);
                offset += n;
            }
            while (offset < data.Length);
            byte[] bytes = all.ToArray();
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
