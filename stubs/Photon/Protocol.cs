// Stand-in for the Photon client library: the wire format of the stand-in, shared by the client peer and the
// game-server stand-in. A frame is [int length][byte kind][byte code][short returnCode][string text][parameters].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Only the types tested below can be written, and any other array (a string[], say) goes out
    /// as T.Array, so Read gives it back as object[] and its element type is lost; Photon's own
    /// serializer gives string[] and other typed arrays back with their type.
    /// </summary>
    public static class Protocol
    {
        public const byte Request = 0, Response = 1, Event = 2;

        public class Message
        {
            public byte Kind;
            public byte Code;
            public short ReturnCode;
            public string Text;
            public Dictionary<byte, object> Parameters;
        }

        public static void WriteMessage(Stream s, Message m)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(m.Kind);
            w.Write(m.Code);
            w.Write(m.ReturnCode);
            w.Write(m.Text ?? string.Empty);
            Write(w, m.Parameters);
            byte[] body = ms.ToArray();
            byte[] len = BitConverter.GetBytes(body.Length);
            s.Write(len, 0, 4);
            s.Write(body, 0, body.Length);
            s.Flush();
        }

        /// <summary>Reads one frame; null at the end of the stream.</summary>
        public static Message ReadMessage(Stream s)
        {
            byte[] len = ReadExactly(s, 4);
            if (len == null)
            {
                return null;
            }
            byte[] body = ReadExactly(s, BitConverter.ToInt32(len, 0));
            if (body == null)
            {
                return null;
            }
            BinaryReader r = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
            return new Message
            {
                Kind = r.ReadByte(),
                Code = r.ReadByte(),
                ReturnCode = r.ReadInt16(),
                Text = r.ReadString(),
                Parameters = (Dictionary<byte, object>)Read(r)
            };
        }

        private static byte[] ReadExactly(Stream s, int n)
        {
            byte[] buf = new byte[n];
            for (int got = 0; got < n;)
            {
                int k = s.Read(buf, got, n - got);
                if (k <= 0)
                {
                    return null;
                }
                got += k;
            }
            return buf;
        }

        private enum T : byte { Null, Bool, Byte, Short, Int, Long, Float, Double, String, Bytes, Ints, Array, Dict, Hashtable }

        public static void Write(BinaryWriter w, object v)
        {
            if (v == null) { w.Write((byte)T.Null); }
            else if (v is bool) { w.Write((byte)T.Bool); w.Write((bool)v); }
            else if (v is byte) { w.Write((byte)T.Byte); w.Write((byte)v); }
            else if (v is short) { w.Write((byte)T.Short); w.Write((short)v); }
            else if (v is int) { w.Write((byte)T.Int); w.Write((int)v); }
            else if (v is long) { w.Write((byte)T.Long); w.Write((long)v); }
            else if (v is float) { w.Write((byte)T.Float); w.Write((float)v); }
            else if (v is double) { w.Write((byte)T.Double); w.Write((double)v); }
            else if (v is string) { w.Write((byte)T.String); w.Write((string)v); }
            else if (v is byte[]) { byte[] b = (byte[])v; w.Write((byte)T.Bytes); w.Write(b.Length); w.Write(b); }
            else if (v is int[]) { int[] a = (int[])v; w.Write((byte)T.Ints); w.Write(a.Length); foreach (int i in a) w.Write(i); }
            else if (v is Dictionary<byte, object>)
            {
                Dictionary<byte, object> d = (Dictionary<byte, object>)v;
                w.Write((byte)T.Dict);
                w.Write(d.Count);
                foreach (KeyValuePair<byte, object> kv in d) { w.Write(kv.Key); Write(w, kv.Value); }
            }
            else if (v is Hashtable)
            {
                Hashtable h = (Hashtable)v;
                w.Write((byte)T.Hashtable);
                w.Write(h.Count);
                foreach (DictionaryEntry kv in h) { Write(w, kv.Key); Write(w, kv.Value); }
            }
            else if (v is Array)
            {
                Array a = (Array)v;
                w.Write((byte)T.Array);
                w.Write(a.Length);
                foreach (object o in a) Write(w, o);
            }
            else { throw new ArgumentException("Protocol: can't write a " + v.GetType()); }
        }

        public static object Read(BinaryReader r)
        {
            switch ((T)r.ReadByte())
            {
                case T.Null: return null;
                case T.Bool: return r.ReadBoolean();
                case T.Byte: return r.ReadByte();
                case T.Short: return r.ReadInt16();
                case T.Int: return r.ReadInt32();
                case T.Long: return r.ReadInt64();
                case T.Float: return r.ReadSingle();
                case T.Double: return r.ReadDouble();
                case T.String: return r.ReadString();
                case T.Bytes: return r.ReadBytes(r.ReadInt32());
                case T.Ints:
                    {
                        int[] a = new int[r.ReadInt32()];
                        for (int i = 0; i < a.Length; i++) a[i] = r.ReadInt32();
                        return a;
                    }
                case T.Dict:
                    {
                        int n = r.ReadInt32();
                        Dictionary<byte, object> d = new Dictionary<byte, object>(n);
                        for (int i = 0; i < n; i++) { byte k = r.ReadByte(); d[k] = Read(r); }
                        return d;
                    }
                case T.Hashtable:
                    {
                        int n = r.ReadInt32();
                        Hashtable h = new Hashtable(n);
                        for (int i = 0; i < n; i++) { object k = Read(r); h[k] = Read(r); }
                        return h;
                    }
                case T.Array:
                    {
                        object[] a = new object[r.ReadInt32()];
                        for (int i = 0; i < a.Length; i++) a[i] = Read(r);
                        return a;
                    }
            }
            throw new InvalidDataException("Protocol: bad type tag");
        }
    }
}
