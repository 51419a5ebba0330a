// Stand-in transport: the framing of stubs/native/wire.h (u32 LE length + body; i32 LE; blob = u32 length + bytes).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

// stubs/CTP links this file too, under its own namespace, so that the two assemblies don't both hold Quant.Stubs.Wire.
#if CTP_STANDIN
namespace CTP.Transport
#else
namespace Quant.Stubs
#endif
{
	public class WireReader
	{
		private readonly byte[] _body;
		private int _pos;

		public WireReader(byte[] body)
		{
			_body = body;
		}

		// Past the end an i32 reads as 0 and a blob as empty, as in wire.c.
		public int I32()
		{
			if (_pos + 4 > _body.Length)
			{
				return 0;
			}
			int v = BitConverter.ToInt32(_body, _pos);
			_pos += 4;
			return v;
		}

		public byte[] Blob()
		{
			if (_pos + 4 > _body.Length)
			{
				return new byte[0];
			}
			uint n = BitConverter.ToUInt32(_body, _pos);
			if (n > _body.Length - _pos - 4)
			{
				return new byte[0];
			}
			byte[] b = new byte[n];
			Array.Copy(_body, _pos + 4, b, 0, n);
			_pos += 4 + (int)n;
			return b;
		}

		public string Str()
		{
			return Encoding.UTF8.GetString(Blob());
		}
	}

	public class WireWriter
	{
		private readonly MemoryStream _body = new MemoryStream();

		public WireWriter I32(int v)
		{
			_body.Write(BitConverter.GetBytes(v), 0, 4);
			return this;
		}

		public WireWriter Blob(byte[] b)
		{
			b = b ?? new byte[0];
			I32(b.Length);
			_body.Write(b, 0, b.Length);
			return this;
		}

		public WireWriter Str(string s)
		{
			return Blob(Encoding.UTF8.GetBytes(s ?? ""));
		}

		public byte[] ToArray()
		{
			return _body.ToArray();
		}
	}

	public static class Wire
	{
		public static WireWriter Rc(int rc)
		{
			return new WireWriter().I32(rc);
		}

		public static byte[] ReadFrame(Stream s)
		{
			try
			{
				byte[] head = new byte[4];
				if (!ReadAll(s, head))
				{
					return null;
				}
				uint n = BitConverter.ToUInt32(head, 0);
				if (n > 256u << 20)
				{
					return null;
				}
				byte[] body = new byte[n];
				return ReadAll(s, body) ? body : null;
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				return null;
			}
		}

		public static void WriteFrame(Stream s, WireWriter w)
		{
			byte[] body = w.ToArray();
			byte[] frame = new byte[4 + body.Length];
			BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
			body.CopyTo(frame, 4);
			s.Write(frame, 0, frame.Length);
		}

		// Answers requests until the peer closes or the handler returns null.
		public static void Serve(Stream s, Func<string, WireReader, WireWriter> handle)
		{
			byte[] body;
			while ((body = ReadFrame(s)) != null)
			{
				WireReader r = new WireReader(body);
				string op = r.Str();
				WireWriter reply;
				try
				{
					reply = handle(op, r);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("StubServer: " + op + ": " + ex);
					reply = Rc(-1);
				}
				if (reply == null)
				{
					return;
				}
				try
				{
					WriteFrame(s, reply);
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
				{
					return;
				}
			}
		}

		public static byte[] Bytes<T>(T value) where T : struct
		{
			int size = Marshal.SizeOf<T>();
			byte[] b = new byte[size];
			IntPtr p = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(b, 0, p, size);
				Marshal.StructureToPtr(value, p, false);
				Marshal.Copy(p, b, 0, size);
			}
			finally
			{
				Marshal.FreeHGlobal(p);
			}
			return b;
		}

		private static bool ReadAll(Stream s, byte[] b)
		{
			int got = 0;
			while (got < b.Length)
			{
				int k = s.Read(b, got, b.Length - got);
				if (k <= 0)
				{
					return false;
				}
				got += k;
			}
			return true;
		}
	}
}
