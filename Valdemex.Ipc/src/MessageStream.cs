/*
 * Holds a message's values in one of two modes, and each instance serves only the side its
 * constructor set up. Built from a list of values, it serializes them with ToArray; built around a
 * BinaryReader over received bytes, it answers the Read methods. ToArray writes the values back to
 * back with no type tags. A receiver must therefore call the Read methods in the same order and
 * with the same types the sender used.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Valdemex.Ipc
{
    /// <summary>
    /// The server sends back the message a handler returns, or "ok" when it returns null; the
    /// client ignores the returned message.
    /// </summary>
    public delegate MessageStream MessageHandler(MessageStream msg);
    
    public class MessageStream
    {
        private object[] args;
        private BinaryReader br;

        internal MessageStream(BinaryReader br)
        {
            this.br = br;
        }

        public MessageStream(params object[] args)
        {
            this.args = args;
        }

        public byte[] ToArray()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    if (args.Length > 0)
                    {
                        foreach(var a in args)
                        {
                            WriteObject(a, writer);
                        }
                    }
                    writer.Flush();
                }
                return memoryStream.ToArray();
            }
        }

        public byte ReadByte()
        {
            return br.ReadByte();
        }

        public short ReadInt16()
        {
            return br.ReadInt16();
        }

        public int ReadInt32()
        {
            return br.ReadInt32();
        }

        public long ReadInt64()
        {
            return br.ReadInt64();
        }

        public float ReadFloat()
        {
            return br.ReadSingle();
        }

        public double ReadDouble()
        {
            return br.ReadDouble();
        }

        public string ReadString()
        {
            // The prefix counts bytes, not characters: "ab" is stored as the int 4 followed by
            // four UTF-16 bytes.
            var size = br.ReadInt32();
            byte[] content = br.ReadBytes(size);
            return Encoding.Unicode.GetString(content);
        }

        private void WriteObject(object o, BinaryWriter bw)
        {
            Type t = o.GetType();
            // Dispatch uses the runtime type's simple name, so only these exact types are written.
            // Any other value, such as a bool, is logged and skipped and leaves no bytes, which
            // shifts what the receiver reads.
            switch (t.Name)
            {
                case "Byte":
                    bw.Write((byte)o);
                    break;
                case "Int16":
                    bw.Write((short)o);
                    break;
                case "Int32":
                    bw.Write((int)o);
                    break;
                case "Int64":
                    bw.Write((long)o);
                    break;
                case "Single":
                    bw.Write((float)o);
                    break;
                case "Double":
                    bw.Write((double)o);
                    break;
                case "String":
                    var s = (string)o;
                    var bytes = Encoding.Unicode.GetBytes(s);
                    // The length goes in as the four bytes of an int, which ReadString reads back
                    // with ReadInt32 before taking that many bytes.
                    bw.Write(BitConverter.GetBytes(bytes.Length));
                    bw.Write(bytes);
                    break;
                default:
                    Console.WriteLine("[MessageStream] Unsupported type [{0}]", t.Name);
                    break;
            }
        }
    }

}
