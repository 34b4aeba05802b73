using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace DORLAFEN
{	
	public class Utils
	{
		/// <summary>
		/// Created with default settings, so its decimal separator is a period whatever the user's
		/// culture.
		/// </summary>
		static public System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
		/// <summary>
		/// Кодирование паролей.
		/// </summary>
		public static string PasswordEncode(string psw)
		{
			SHA256Managed sha = new SHA256Managed();
			// SHA-256 over the UTF-8 bytes, as Base64, so every result is 44 characters long.
			return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(psw)));
		}
		
		
		/// <summary>
		/// Декомпрессия буфера.
		/// </summary>
		public static byte[] GZipDecompress(byte[] input)
		{
			using (MemoryStream stream = new MemoryStream(input))  {
				using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress)) {
					// The output length is unknown in advance, so bytes are collected one at a
					// time until ReadByte returns -1.
					List<byte> bb = new List<byte>();
					int b = zip.ReadByte();
					while (b!= -1) {
						bb.Add((byte)b);
						b = zip.ReadByte();
					}
					
					
					return bb.ToArray();
				}
			}
		}
		
		/// <summary>
		/// Сжатие буфера.
		/// </summary>
		public static byte[] GZipCompress(byte[] input)
		{
			using (MemoryStream ms = new MemoryStream()) {
				using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress)) {
					zip.Write(input, 0, input.Length);
				}
				// ToArray comes after the inner using has closed the GZipStream, which writes the
				// final block and footer. MemoryStream.ToArray still works on the closed stream.
				return ms.ToArray();
			}
		}
		
		/// <summary>
		/// Шифрование.
		/// </summary>		
		public static byte[] Encrypt(byte[] clearTextBytes, string key16, string key32)
		{
			SymmetricAlgorithm SA = System.Security.Cryptography.SymmetricAlgorithm.Create();
			MemoryStream ms1 = new MemoryStream();
			// key16 supplies the IV and key32 the key, both as ASCII bytes, so 16 and 32
			// characters give 16 and 32 bytes. Decrypt needs the same two strings.
			byte[] iv = Encoding.ASCII.GetBytes(key16);
			byte[] ky = Encoding.ASCII.GetBytes(key32);
			CryptoStream cs1 = new CryptoStream(ms1, SA.CreateEncryptor(ky, iv), CryptoStreamMode.Write);
			cs1.Write(clearTextBytes, 0, clearTextBytes.Length);
			// Closing the CryptoStream flushes the last padded block into ms1; reading ms1 before
			// this would lose it.
			cs1.Close();
			return ms1.ToArray();
		}
		
		/// <summary>
		/// Дешифрование.
		/// </summary>
		public static byte[] Decrypt(byte[] encryptedTextBytes, string key16, string key32)
		{
			MemoryStream ms1 = new MemoryStream();
			SymmetricAlgorithm SA = System.Security.Cryptography.SymmetricAlgorithm.Create();
			byte[] iv = Encoding.ASCII.GetBytes(key16);
			byte[] ky = Encoding.ASCII.GetBytes(key32);
			CryptoStream cs1 = new CryptoStream(ms1, SA.CreateDecryptor(ky, iv), CryptoStreamMode.Write);
			cs1.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
			cs1.Close();
			return ms1.ToArray();
		}
		
		/// <summary>
		/// Распаковка набора объектов из бинарного буфера bb.
		/// </summary>	
		public static object[] UnpackTypeObjectList(byte[] bb)
		{
			int pos = 0;
			if (bb == null)  return null;
			
			List<object> parameters = new List<object>();
			if (bb.Length > 0) {
				// pos is shared with UnpackTypeObject, which sets it to -1 once the end is
				// reached. A null buffer gives null, and an empty buffer gives an empty array.
				while (pos >= 0 && pos < bb.Length) 
					parameters.Add(UnpackTypeObject(bb, ref pos));
			}
			return parameters.ToArray();
		}
		

		/// <summary>
		/// Распаковка объекта из бинарного буфера bb.
		/// </summary>	
		public static object UnpackTypeObject(byte[] bb)
		{
			int pos = 0;
			return UnpackTypeObject(bb, ref pos);
		}
		
		/// <summary>
		/// Распаковка объекта из бинарного буфера bb, со смещением start.
		/// </summary>
		public static object UnpackTypeObject(byte[] bb, ref int start)
		{
			object res = null;
			
			if (bb == null || bb.Length <= start)  {
				start = -1;
				return null;
			}

			MemoryStream ms = new MemoryStream(bb, start, bb.Length - start);
			
			// The layout matches PackTypedObject: a type byte, where 0 means null, then a byte
			// with the size of the length field, that many length bytes, and then the data.
			byte type = (byte)ms.ReadByte(); start++;
			if (type == 0)  {
				return null;
			}
			byte blen = (byte)ms.ReadByte(); start++;
			byte[] len = null;
			byte[] data = null;
			
			if (blen > 0) {
				len = new byte[blen];
				int count = ms.Read(len, 0, len.Length); start += len.Length;
				if (count != len.Length)
					throw new Exception("Wrong bytes are readed");

				int dlen = 0;
				
				// Only the first four of the eight length bytes written by PackTypedObject are
				// read. On a little-endian machine these are the low four, so lengths below 2^31
				// round-trip.
				dlen = BitConverter.ToInt32(len, 0);
								
				data = new byte[dlen];
				count = ms.Read(data, 0, dlen); start += dlen;
				if (count != data.Length)
					throw new Exception("Wrong bytes are readed");

				if (start >= bb.Length)
					start = -1;
				
				ms.Close();
			}
			
			// DateTime values come back wrapped in DTime, and byte arrays come back as Object. A
			// String with no data becomes "", and an unlisted type byte yields null.
			switch ((DbType)type) {
				case DbType.Single: res = BitConverter.ToSingle(data, 0); break;
				case DbType.Double: res = BitConverter.ToDouble(data, 0); break;
				case DbType.String: res = (data != null && data.Length > 0) ? Encoding.UTF8.GetString(data) : ""; break;
				case DbType.DateTime: res = new DTime(new DateTime(BitConverter.ToInt64(data, 0))); break;
				case DbType.Int32:  res = BitConverter.ToInt32(data, 0); break;
				case DbType.UInt32:  res = BitConverter.ToUInt32(data, 0); break;
				case DbType.Int64:  res = BitConverter.ToInt64(data, 0); break;
				case DbType.UInt64:  res = BitConverter.ToUInt64(data, 0); break;
				case DbType.Boolean:  res = BitConverter.ToBoolean(data, 0); break;
				case DbType.Object:  res = data; break;
			}
			return res;
		}
		
		/// <summary>
		/// Распаковка записи типа T из бинарного буфера bb.
		/// </summary>
		public static T UnpackRecord<T>(byte[] bb) where T : Record, new()
		{
			T rec;
			if (!UnpackRecord<T>(out rec, bb)) return null;
			return rec;
		}
		
		public static bool UnpackRecord(Dictionary<string, object> rec, byte[] bb)
		{
			try {
				object[] vals = UnpackTypeObjectList(bb);
				// Items alternate name and value; a repeated name overwrites the earlier value.
				// Any exception, such as a null buffer or an odd item count, becomes false,
				// possibly after some keys were already set.
				for (int i = 0; i < vals.Length; i += 2) {
					rec[vals[i].ToString()] = vals[i + 1];
				}
				return true;
			} catch (Exception) { }
			return false;
		}

		/// <summary>
		/// Распаковка записи type_ в t из бинарного буфера bb.
		/// </summary>	
		public static bool UnpackRecord<T>(out T t, byte[] bb) where T : Record, new()
		{
			// t is assigned before anything can fail, so it is never null, even when false is
			// returned.
			t = new T();
			
			try {
				object[] vals = UnpackTypeObjectList(bb);
				for (int i=0; i<vals.Length; i+=2) {
					t[vals[i].ToString()] = vals[i + 1];
				}
				return true;
			} catch (Exception) { }
			return false;
		}
		
		/// <summary>
		/// Упаковка записи rec с набором полей fields в бинарный буфер.
		/// </summary>	
		public static byte[] PackRecord(Dictionary<string, object> rec, string fields = null)
		{
			// The names are split on commas only, so any spaces stay part of the names. A name
			// missing from rec makes the lookup throw.
			string[] keys = fields == null? rec.Keys.ToArray() : fields.Split(new char[]{','});
			List<object> vals = new List<object>();
			foreach(string field in keys) {
				vals.Add(field);
				vals.Add(rec[field]);
			}
			
			return PackTypeObjectList(vals.ToArray());
		}
		
		/// <summary>
		/// Упаковка набора объектов list в бинарный буфер.
		/// </summary>	
		public static byte[] PackTypeObjectList(object[] list)
		{
			List<byte> bb = new List<byte>();
			foreach (object o in list) {
				bb.AddRange(PackTypedObject(o));
			}
			return bb.ToArray();
		}
		
		/// <summary>
		/// Упаковка объекта o в бинарный буфер.
		/// </summary>	
		public static byte[] PackTypedObject(object o)
		{
			// type len data
			byte[] data = null;
			byte type = 0;
			
			if (o != null) {
				// Types are matched exactly, so short, decimal and other unlisted types throw; a
				// null o packs to the single byte 0.
				if (o.GetType() == typeof(int)) {
					data = BitConverter.GetBytes(Convert.ToInt32(o));
					type = (byte)DbType.Int32;
				} else if (o.GetType() == typeof(uint)) {
					data = BitConverter.GetBytes(Convert.ToUInt32(o));
					type = (byte)DbType.UInt32;
				} else if (o.GetType() == typeof(long)) {
					data = BitConverter.GetBytes(Convert.ToInt64(o));
					type = (byte)DbType.Int64;
				} else if (o.GetType() == typeof(ulong)) {
					data = BitConverter.GetBytes(Convert.ToUInt64(o));
					type = (byte)DbType.UInt64;
				} else if (o.GetType() == typeof(byte[])) {
					data = (byte[])o;
					type = (byte)DbType.Object;
				} else if (o.GetType() == typeof(string)) {
					data = Encoding.UTF8.GetBytes(o as string);
					type = (byte)DbType.String;
				} else if (o.GetType() == typeof(DateTime)) {
					data = BitConverter.GetBytes(((DateTime)o).Ticks);
					type = (byte)DbType.DateTime;
				} else if (o.GetType() == typeof(DTime)) {
					data = BitConverter.GetBytes((o as DTime).Value.Ticks);
					type = (byte)DbType.DateTime;
				} else if (o.GetType() == typeof(float)) {
					data = BitConverter.GetBytes((float)o);
					type = (byte)DbType.Single;
				} else if (o.GetType() == typeof(double)) {
					data = BitConverter.GetBytes((double)o);
					type = (byte)DbType.Double;
				} else if (o.GetType() == typeof(bool)) {
					data = BitConverter.GetBytes((bool)o);
					type = (byte)DbType.Boolean;
				} else {
					throw new Exception("Unknown type of data");
				}
			}
			
			byte[] outp = new byte[1];
			if (data != null) {
				byte[] len = BitConverter.GetBytes((long)data.Length);
				// Example: int 5 gives 4 data bytes, so the entry is 1 + 1 + 8 + 4 = 14 bytes: the
				// type, the value 8, the length 4 in eight bytes, then the value.
				outp = new byte[1 /*type*/ + 1 /*sizeof len*/ + len.Length /*len*/ + data.Length];
				outp[0] = type;
				outp[1] = (byte)len.Length;
				len.CopyTo(outp, 2);
				data.CopyTo(outp, 2 + len.Length);
			} 
			
			return outp;
		}
		
		/// <summary>
		/// Дополнить строку needLength символом c с левой стороны.
		/// </summary>
		public static string CharSpaceLeft(string text, int needLength, char c)
		{
			if (text == null) text = "";
			if (text.Length < needLength) {
				// For example, ("7", 3, '0') gives "007". Text already at or over needLength is
				// returned unchanged, never cut.
				text = new string(c, needLength - text.Length) + text;
			}
			return text;
		}

		/// <summary>
		/// Дополнить строку needLength символом "0" с левой стороны.
		/// </summary>
		public static string NumberZeroLeft(int num, int needLength)
		{
			return CharSpaceLeft(num.ToString(), needLength, '0');
		}
		
		public static string SSNCode(string ssn, IDbConnection conn)
		{
			// The ssn is placed on both sides of a fixed text, and the whole string is hashed on
			// the server by DBSha256.
			return DBSha256(string.Format("{0}SSN_SALT_PLACEHOLDER{0}", ssn), conn);
		}
		
		
		public static byte[] ToMD5(string s)
		{
			if (s == null || s.Length == 0) return null;
			
			return System.Security.Cryptography.MD5.Create().ComputeHash(
				System.Text.Encoding.UTF8.GetBytes(s));
		}
		
		public static string ToBase64(string s)
		{
			if (s == null || s.Length == 0) return "";
			
			return Convert.ToBase64String(
				System.Text.Encoding.UTF8.GetBytes(s));
		}
			
		public static string FromBase64(string s)
		{
			if (s == null || s.Length == 0) return "";
			
			return System.Text.Encoding.UTF8.GetString(
				Convert.FromBase64String(s));
		}
			
		public static string DBSha256(string v, IDbConnection conn)
		{
			// The server's sha2 function computes the hash; a null v is sent as "". The result is
			// cast with as, so a non-string result gives null.
			IDbCommand cmd = DB.Command("select sha2(@v,256)", conn, null, "v", v ?? "");
			object res = cmd.ExecuteScalar();
			return res as string;
		}
		
		public static string Sha256Encode(string v)
		{
			SHA256Managed shaM = new SHA256Managed();

			// The UTF-16 bytes are hashed, and the 32-byte hash is decoded back as UTF-16, giving
			// 16 characters. The encoding differs from both PasswordEncode and DBSha256.
			byte[] result = shaM.ComputeHash(System.Text.Encoding.Unicode.GetBytes(v));
			v = System.Text.Encoding.Unicode.GetString(result);
			return v;
		}
		
		public static Rectangle Screen
		{
			get { return System.Windows.Forms.Screen.GetWorkingArea(new Point(100, 100)); }
		}
		
		/// <summary>
		/// Converts locale-specific string to double.
		/// </summary>
		public static double ToDouble(string s)
		{
			if (s == null || s.Length==0) return 0;
			
			// Period and comma both become nfi's separator, so "3,5" and "3.5" both give 3.5.
			// "1.234,5" becomes "1.234.5", which makes Convert throw.
			s = s.Replace(".", nfi.NumberDecimalSeparator);
			s = s.Replace(",", nfi.NumberDecimalSeparator);
			return Convert.ToDouble(s, nfi);
		}
		
		/// <summary>
		/// Converts locale-specific string to single.
		/// </summary>
		public static float ToSingle(string s)
		{
			s = s.Replace(".", nfi.NumberDecimalSeparator);
			s = s.Replace(",", nfi.NumberDecimalSeparator);
			return Convert.ToSingle(s, nfi);
		}
		
		/// <summary>
		/// Converts from double to string.
		/// </summary>
		public static string FromDouble(double v)
		{
			return Convert.ToString(v, nfi);
		}
		
		/// <summary>
		/// Converts from string to color.
		/// </summary>
		public static Color ColorFromString(string color)
		{
			// A leading # is parsed as an HTML color code; anything else is looked up as a color
			// name.
			if (color.StartsWith("#")) {
				return ColorTranslator.FromHtml(color);
			}
			
			return Color.FromName(color);
			
		}
	}
}
