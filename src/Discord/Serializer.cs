/*
 * Reads or writes a binary stream through one symmetric API. The same Var, list and array calls
 * write in Writing mode and read back in Reading mode, so one OnSerialize method can serve both
 * directions. Data lives in an in-memory stream that can be exported as bytes or Base64,
 * gzip-compressed after writing and decompressed before reading. A stored data version lets
 * AfterVersion calls default fields newer than the data, and lets Deleted calls consume fields
 * that older data still holds. Fields must be visited in the same order and with the same types on
 * both sides, because nothing in the stream marks where one field ends.
 */
using UnityEngine;

using System.Collections.Generic;

using System;
using System.IO;
using System.IO.Compression;

namespace Discord
{
	public class Serializer : IDisposable
	{
		/// <summary>
		/// Version of the data, compared against every expectedVersion argument. It is set by
		/// ReadDataVersion, WriteDataVersion or Version, and stays 0 otherwise.
		/// </summary>
		private int m_dataVersion;
		/// <summary>
		/// Backing store shared by whichever writer or reader exists. Bytes, FromBase64, Compress
		/// and Decompress replace it.
		/// </summary>
		private MemoryStream m_memoryStream;

		private BinaryWriter m_binaryWriter;
		private BinaryReader m_binaryReader;

		/// <summary>
		/// Fixed at construction; it decides whether Var and the list and array helpers write or
		/// read.
		/// </summary>
		private Mode m_mode;
		
		/// <summary>
		/// Sets only the version; the stream, writer and reader stay unset, and m_mode keeps its
		/// default value, Reading.
		/// </summary>
		private Serializer(int currentVersion)
		{
			m_dataVersion = currentVersion;
		}

		public Serializer(Mode mode)
		{
			m_mode = mode;
			
			// Only the wrapper that matches the mode is created and the other stays null, so each
			// instance works in one direction only.
			m_memoryStream = new MemoryStream();
			
			if (mode == Mode.Writing)
			{
				m_binaryWriter = new BinaryWriter(m_memoryStream);
			}
			else
			{
				m_binaryReader = new BinaryReader(m_memoryStream);
			}
		}

		public int Version
		{
			get { return m_dataVersion; }
			set { m_dataVersion = value; }
		}

		public bool IsWriting { get { return m_mode == Mode.Writing; } }
		public bool IsReading { get { return m_mode == Mode.Reading; } }

		/// <summary>
		/// Reports the whole stream length, not the current position.
		/// </summary>
		public long SizeBytes
		{
			get
			{
				if (IsWriting)
				{
					return m_binaryWriter.BaseStream.Length;
				}
				if (IsReading)
				{
					return m_binaryReader.BaseStream.Length;
				}

				return 0;
			}
		}

		public byte[] Bytes
		{
			set
			{
				// Swaps in a stream over the given array, which cannot grow. In reading mode a new
				// reader is built on it, so reading restarts at offset 0.
				if (m_memoryStream != null)
				{
					m_memoryStream.Dispose();
					m_memoryStream = null;
				}
				m_memoryStream = new MemoryStream(value);

				// Only need to rebuild the BinaryReader (BinaryWriter is never used on final bytes)
				if (m_binaryReader != null)
				{
					m_binaryReader = new BinaryReader(m_memoryStream);
				}
			}

			get
			{
				// ToArray copies the entire contents no matter where the position is.
				return m_memoryStream.ToArray();
			}
		}
		
		/// <summary>
		/// Moves whichever wrapper exists back to offset 0, so the next call reads or overwrites
		/// from the start.
		/// </summary>
		public void ResetPosition()
		{
			if (m_binaryWriter != null)
			{
				m_binaryWriter.BaseStream.Seek(0, SeekOrigin.Begin);
			}
			if (m_binaryReader != null)
			{
				m_binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// For a field added in expectedVersion, writers always store it. Readers load it only when
		/// the stored version is at least expectedVersion; otherwise they get defaultValue and
		/// consume no bytes. Example: a field added in 3 and data stored at 2 gives 3 &lt;= 2,
		/// which is false, so the default is used.
		/// </summary>
		public void VarAfterVersion<varType>(ref varType variable, uint expectedVersion, varType defaultValue)
		{
			if (this.IsWriting)
			{
				this.Write<varType>(ref variable);
				return;
			}
			else if (expectedVersion <= this.m_dataVersion)
			{
				this.Read<varType>(ref variable);
				return;
			}
			else
			{
				variable = defaultValue;
				return;
			}
		}

		/// <summary>
		/// For a field removed in expectedVersion, writers emit nothing. Readers of older data read
		/// the old value into a throwaway so that later fields line up. With expectedVersion 4,
		/// data at version 3 is read and dropped, while data at version 4 is left untouched.
		/// </summary>
		public void VarDeleted<varType>(uint expectedVersion)
		{
			if (this.IsReading && expectedVersion > this.m_dataVersion)
			{
				varType dummyVar = default(varType);
				this.Read<varType>(ref dummyVar);
			}
		}

		/// <summary>
		/// Writes the value in Writing mode; otherwise it overwrites variable with the next value
		/// read.
		/// </summary>
		public void Var<varType>(ref varType variable)
		{
			if (this.IsWriting)
			{
				this.Write<varType>(ref variable);
			}
			else
			{
				this.Read<varType>(ref variable);
			}
		}

		/// <summary>
		/// Picks the layout by type. Vectors and quaternions are written as consecutive floats,
		/// enums as a 4-byte int, and primitives through the matching BinaryWriter overload; any
		/// other type throws NotSupportedException. The casts through object box the generic value
		/// so it can be unboxed to the concrete type.
		/// </summary>
		private void Write<varType>(ref varType variable)
		{
			// Reference conversions
			if (typeof(varType) == typeof(Vector3))
			{
				Vector3 castVariable = (Vector3)(object)variable;
				m_binaryWriter.Write(castVariable.x);
				m_binaryWriter.Write(castVariable.y);
				m_binaryWriter.Write(castVariable.z);
				return;
			}
			else if (typeof(varType) == typeof(Vector2))
			{
				Vector2 castVariable = (Vector2)(object)variable;
				m_binaryWriter.Write(castVariable.x);
				m_binaryWriter.Write(castVariable.y);
				return;
			}
			else if (typeof(varType) == typeof(Quaternion))
			{
				Quaternion castVariable = (Quaternion)(object)variable;
				m_binaryWriter.Write(castVariable.x);
				m_binaryWriter.Write(castVariable.y);
				m_binaryWriter.Write(castVariable.z);
				m_binaryWriter.Write(castVariable.w);
				return;
			}

			// Enums are written as a int
			if (typeof(varType).IsEnum)
			{
				m_binaryWriter.Write(((int)(object)variable));
				return;
			}

			// Primatives
			TypeCode tc = Type.GetTypeCode(typeof(varType));
			switch (tc)
			{
				case TypeCode.Boolean: m_binaryWriter.Write((bool)(object)variable); break;
				case TypeCode.Byte: m_binaryWriter.Write((byte)(object)variable); break;
				case TypeCode.Char: m_binaryWriter.Write((char)(object)variable); break;
				case TypeCode.Decimal: m_binaryWriter.Write((decimal)(object)variable); break;
				case TypeCode.Double: m_binaryWriter.Write((double)(object)variable); break;
				case TypeCode.Single: m_binaryWriter.Write((float)(object)variable); break;
				case TypeCode.Int16: m_binaryWriter.Write((short)(object)variable); break;
				case TypeCode.Int32: m_binaryWriter.Write((int)(object)variable); break;
				case TypeCode.Int64: m_binaryWriter.Write((long)(object)variable); break;
				case TypeCode.String: m_binaryWriter.Write((string)(object)variable); break;
				case TypeCode.SByte: m_binaryWriter.Write((sbyte)(object)variable); break;
				case TypeCode.UInt16: m_binaryWriter.Write((ushort)(object)variable); break;
				case TypeCode.UInt32: m_binaryWriter.Write((uint)(object)variable); break;
				case TypeCode.UInt64: m_binaryWriter.Write((ulong)(object)variable); break;
				default: throw new NotSupportedException("Type not supported");
			}
		}

		/// <summary>
		/// Mirror of Write: it must consume exactly the bytes Write produced for the same type, in
		/// the same component order. The zero and identity starting values are fully overwritten.
		/// </summary>
		private void Read<varType>(ref varType variable)
		{
			// Reference conversions
			if (typeof(varType) == typeof(Vector3))
			{
				Vector3 castVariable = VectorUtils.zero3;
				castVariable.x = m_binaryReader.ReadSingle();
				castVariable.y = m_binaryReader.ReadSingle();
				castVariable.z = m_binaryReader.ReadSingle();
				variable = (varType)(object)castVariable;
				return;
			}
			else if (typeof(varType) == typeof(Vector2))
			{
				Vector2 castVariable = VectorUtils.zero2;
				castVariable.x = m_binaryReader.ReadSingle();
				castVariable.y = m_binaryReader.ReadSingle();
				variable = (varType)(object)castVariable;
				return;
			}
			else if (typeof(varType) == typeof(Quaternion))
			{
				Quaternion castVariable = Quaternion.identity;
				castVariable.x = m_binaryReader.ReadSingle();
				castVariable.y = m_binaryReader.ReadSingle();
				castVariable.z = m_binaryReader.ReadSingle();
				castVariable.w = m_binaryReader.ReadSingle();
				variable = (varType)(object)castVariable;
				return;
			}

			// Enums are read as a int
			if (typeof(varType).IsEnum)
			{
				variable = (varType)(object)m_binaryReader.ReadInt32();
				return;
			}

			// Primatives
			TypeCode tc = Type.GetTypeCode(typeof(varType));
			switch (tc)
			{
				case TypeCode.Boolean: variable = (varType)(object)m_binaryReader.ReadBoolean(); break;
				case TypeCode.Byte: variable = (varType)(object)m_binaryReader.ReadByte(); break;
				case TypeCode.Char: variable = (varType)(object)m_binaryReader.ReadChar(); break;
				case TypeCode.Decimal: variable = (varType)(object)m_binaryReader.ReadDecimal(); break;
				case TypeCode.Double: variable = (varType)(object)m_binaryReader.ReadDouble(); break;
				case TypeCode.Single: variable = (varType)(object)m_binaryReader.ReadSingle(); break;
				case TypeCode.Int16: variable = (varType)(object)m_binaryReader.ReadInt16(); break;
				case TypeCode.Int32: variable = (varType)(object)m_binaryReader.ReadInt32(); break;
				case TypeCode.Int64: variable = (varType)(object)m_binaryReader.ReadInt64(); break;
				case TypeCode.String: variable = (varType)(object)m_binaryReader.ReadString(); break;
				case TypeCode.SByte: variable = (varType)(object)m_binaryReader.ReadSByte(); break;
				case TypeCode.UInt16: variable = (varType)(object)m_binaryReader.ReadUInt16(); break;
				case TypeCode.UInt32: variable = (varType)(object)m_binaryReader.ReadUInt32(); break;
				case TypeCode.UInt64: variable = (varType)(object)m_binaryReader.ReadUInt64(); break;
				default: throw new NotSupportedException("Type not supported");
			}
		}

		public void WriteByteBuffer(ref byte[] buffer)
		{
			// The raw bytes are written with no length prefix, so the reader must already know the
			// count to pass to ReadByteBuffer.
			m_binaryWriter.Write(buffer);
		}

		public byte[] ReadByteBuffer(int number)
		{
			// Returns a shorter array if the stream ends before number bytes.
			return m_binaryReader.ReadBytes(number);
		}

		public void WriteCharBuffer(ref char[] buffer)
		{
			// Characters are written in the writer's encoding without a count, and ReadCharBuffer
			// takes a character count, not a byte count.
			m_binaryWriter.Write(buffer);
		}

		public char[] ReadCharBuffer(int number)
		{
			return m_binaryReader.ReadChars(number);
		}

		/// <summary>
		/// Version-gated PrimativeList that follows the VarAfterVersion rule. On the default path,
		/// list becomes defaultValue itself, not a copy.
		/// </summary>
		public void PrimativeListAfterVersion<varType>(ref List<varType> list, uint expectedVersion, List<varType> defaultValue)
		{
			if (this.IsWriting)
			{
				this.PrimativeList(ref list);
				return;
			}
			else if (expectedVersion <= this.m_dataVersion)
			{
				this.PrimativeList(ref list);
				return;
			}
			else
			{
				list = defaultValue;
				return;
			}
		}

		/// <summary>
		/// Reads and discards a count-prefixed list only from data older than expectedVersion.
		/// </summary>
		public void PrimativeListDeleted<varType>(uint expectedVersion)
		{
			if (this.IsReading && expectedVersion > this.m_dataVersion)
			{
				List<varType> dummyList = new List<varType>();
				this.PrimativeList(ref dummyList);
			}
		}

		/// <summary>
		/// Layout is an int count followed by each element written through Var. Reading always
		/// builds a new list, which replaces the caller's list, and a stored count of 0 gives an
		/// empty list. The list must not be null when writing.
		/// </summary>
		public void PrimativeList<varType>(ref List<varType> list)
		{
			if (this.IsWriting)
			{
				int size = list.Count;
				this.Var<int>(ref size);
				foreach (varType variable in list)
				{
					// A foreach variable cannot be passed by ref, so each element is copied to a
					// local first.
					varType lVariable = variable;
					this.Var<varType>(ref lVariable);
				}
			}
			else
			{
				int size = default(int);
				this.Var<int>(ref size);

				list = new List<varType>();
				for (int i = 0; i < size; i++)
				{
					varType variable = default(varType);
					this.Var<varType>(ref variable);
					list.Add(variable);
				}
			}
		}

		/// <summary>
		/// Same version rule as VarAfterVersion, applied to lists of ISerializable.
		/// </summary>
		public void SingleTypeListAfterVersion<varType>(ref List<varType> list, uint expectedVersion, List<varType> defaultValue) where varType : ISerializable
		{
			if (this.IsWriting)
			{
				this.SingleTypeList(ref list);
				return;
			}
			else if (expectedVersion <= this.m_dataVersion)
			{
				this.SingleTypeList(ref list);
				return;
			}
			else
			{
				list = defaultValue;
				return;
			}
		}

		public void SingleTypeListDeleted<varType>(uint expectedVersion)  where varType : ISerializable
		{
			if (this.IsReading && expectedVersion > this.m_dataVersion)
			{
				List<varType> dummyList = new List<varType>();
				this.SingleTypeList(ref dummyList);
			}
		}

		/// <summary>
		/// Like PrimativeList, but each element writes and reads itself through OnSerialize. On
		/// read, each element is created with Activator.CreateInstance(type, true), which also
		/// accepts a non-public parameterless constructor.
		/// </summary>
		public void SingleTypeList<varType>(ref List<varType> list) where varType : ISerializable
		{
			if (this.IsWriting)
			{
				int size = list.Count;
				this.Var<int>(ref size);
				foreach (varType variable in list)
				{
					variable.OnSerialize(this);
				}
			}
			else
			{
				int size = default(int);
				this.Var<int>(ref size);

				list = new List<varType>();
				for (int i = 0; i < size; i++)
				{
					varType variable = (varType)Activator.CreateInstance(typeof(varType), true);
					variable.OnSerialize(this);
					list.Add(variable);
				}
			}
		}

		public void MultiTypeListAfterVersion<varType>(ref List<varType> list, uint expectedVersion, List<varType> defaultValue) where varType : ISerializable
		{
			if (this.IsWriting)
			{
				this.MultiTypeList(ref list);
				return;
			}
			else if (expectedVersion <= this.m_dataVersion)
			{
				this.MultiTypeList(ref list);
				return;
			}
			else
			{
				list = defaultValue;
				return;
			}
		}

		public void MultiTypeListDeleted<varType>(uint expectedVersion) where varType : ISerializable
		{
			if (this.IsReading && expectedVersion > this.m_dataVersion)
			{
				List<varType> dummyList = new List<varType>();
				this.MultiTypeList(ref dummyList);
			}
		}

		/// <summary>
		/// Stores each element's runtime type name before its data, so a list of a base type can
		/// hold mixed subclasses. The layout is the count, then for each element a full type-name
		/// string followed by that type's OnSerialize output, with OnSerialize found by reflection
		/// on the concrete type.
		/// </summary>
		public void MultiTypeList<varType>(ref List<varType> list) where varType : ISerializable
		{
			if (this.IsWriting)
			{
				int size = list.Count;
				this.Var<int>(ref size);

				foreach (varType variable in list)
				{
					// Write out the type
					Type variableType = variable.GetType();
					string typeName = variableType.FullName;
					this.Var<string>(ref typeName);

					// Call Onserialize
					System.Reflection.MethodInfo method = variableType.GetMethod("OnSerialize");
					object[] parameters = new object[] { this };
					method.Invoke(variable, parameters);
				}
			}
			else
			{
				int size = default(int);
				this.Var<int>(ref size);

				list = new List<varType>();
				for (int i = 0; i < size; i++)
				{
					// Read in the type
					string variableTypeString = string.Empty;
					this.Var<string>(ref variableTypeString);

					// Type.GetType with a name that has no assembly qualifier searches only the
					// calling assembly and mscorlib.
					Type variableType = Type.GetType(variableTypeString);

					varType variable = (varType)Activator.CreateInstance(variableType, true);

					// Call OnSerialize
					if (variableType != null)
					{
						System.Reflection.MethodInfo method = variableType.GetMethod("OnSerialize");
						object[] parameters = new object[] { this };
						method.Invoke(variable, parameters);
					}

					list.Add(variable);
				}
			}
		}

		/// <summary>
		/// Count-prefixed like PrimativeList. A null array is written as count 0, and the caller's
		/// reference becomes an empty array. On read, a new array is allocated only for a count
		/// above 0, so a count of 0 leaves arr as passed in.
		/// </summary>
		public void PrimativeArray<varType>(ref varType[] arr)
		{
			if (this.IsWriting)
			{
				if (arr == null)
				{
					arr = new varType[0];
				}
				int size = (arr != null) ? arr.Length : 0;
				this.Var<int>(ref size);
				foreach (varType variable in arr)
				{
					varType lVariable = variable;
					this.Var<varType>(ref lVariable);
				}
			}
			else
			{
				int size = default(int);
				this.Var<int>(ref size);

				if (size > 0)
				{
					arr = new varType[size];
				}

				for (int i = 0; i < size; i++)
				{
					varType variable = default(varType);
					this.Var<varType>(ref variable);
					arr[i] = variable;
				}
			}
		}

		/// <summary>
		/// Same layout as SingleTypeList but into an array. Reading always allocates a new array,
		/// which is empty for count 0, and builds elements with
		/// Activator.CreateInstance&lt;varType&gt;(), which needs a public parameterless
		/// constructor or a struct.
		/// </summary>
		public void SingleTypeArray<varType>(ref varType[] arr) where varType : ISerializable
		{
			if (this.IsWriting)
			{
				if (arr == null)
				{
					arr = new varType[0];
				}
				int size = arr.Length;
				this.Var<int>(ref size);
				foreach (varType variable in arr)
				{
					variable.OnSerialize(this);
				}
			}
			else
			{
				int size = default(int);
				this.Var<int>(ref size);

				arr = new varType[size];

				for (int i = 0; i < size; i++)
				{
					varType variable = Activator.CreateInstance<varType>();
					variable.OnSerialize(this);
					arr[i] = variable;
				}
			}
		}

		public string ToBase64()
		{
			// Encodes the full stream contents, whatever the current position.
			return Convert.ToBase64String(m_memoryStream.ToArray());
		}

		public void FromBase64(string base64)
		{
			if (m_memoryStream != null)
			{
				m_memoryStream.Dispose();
				m_memoryStream = null;
			}

			byte[] bytes = Convert.FromBase64String(base64);

			// A writable, fixed-size stream over the decoded bytes, with its buffer exposed. The
			// wrapper for the current mode is rebuilt on it, and after the Write the position sits
			// at the end, so it is reset to 0.
			m_memoryStream = new MemoryStream(bytes, 0, bytes.Length, true, true);
			if (m_mode == Mode.Writing)
			{
				m_binaryWriter = new BinaryWriter(m_memoryStream);
			}
			else
			{
				m_binaryReader = new BinaryReader(m_memoryStream);
			}

			m_memoryStream.Write(bytes, 0, bytes.Length);
			m_memoryStream.Position = 0;
		}

		/// <summary>
		/// Gzips everything written so far into a new stream and swaps it in; in reading mode it
		/// returns false and changes nothing. GetBuffer with Length avoids a copy. Closing the
		/// GZipStream flushes its last block, and leaveOpen keeps ms usable, so Bytes and ToBase64
		/// then return compressed data.
		/// </summary>
		public bool Compress()
		{
			if (m_mode == Mode.Writing)
			{
				MemoryStream ms = new MemoryStream();
				GZipStream compressedzipStream = new GZipStream(ms, CompressionMode.Compress, true);
				compressedzipStream.Write(m_memoryStream.GetBuffer(), 0, (int)m_memoryStream.Length);
				compressedzipStream.Close();
				m_memoryStream = ms;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Inflates from the current stream position to the end into a new stream, rewinds it and
		/// builds a fresh reader, so later Var calls read uncompressed data. In writing mode it
		/// returns false.
		/// </summary>
		public bool Decompress()
		{
			if (m_mode == Mode.Reading)
			{
				MemoryStream ms = new MemoryStream();
				GZipStream decompressedzipStream = new GZipStream(m_memoryStream, CompressionMode.Decompress);
				decompressedzipStream.CopyTo(ms);
				ms.Position = 0;
				m_memoryStream = ms;
				m_binaryReader = new BinaryReader(m_memoryStream);
				return true;
			}
			else
			{
				return false;
			}
		}

		// IDisposable
		public void Dispose()
		{
			// Only the stream is disposed; the reader and writer both wrap it.
			if (m_memoryStream != null)
			{
				m_memoryStream.Dispose();
			}
		}

		// Used to simplify static read/write of the data version
		public void WriteDataVersion(int version)
		{
			// The stored version takes effect for later gated writes. ReadDataVersion must read it
			// at the same position, before any gated field, so that the checks use the stored
			// value.
			m_dataVersion = version;
			this.Write<int>(ref m_dataVersion);
		}

		public void ReadDataVersion()
		{
			this.Read<int>(ref m_dataVersion);
		}

		public enum Mode
		{
			Reading = 0,
			Writing = 1
		}
	}
}
