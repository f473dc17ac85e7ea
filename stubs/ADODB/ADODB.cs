// Stand-in for the ADODB interop assembly (Windows' ADO COM library). No package serves it and
// Mono has no ole32 to create its COM objects, so this small replacement keeps a disconnected
// recordset in memory: the members that BririTec calls to build one, and what a caller needs to
// read its rows back (RecordCount, EOF, MoveFirst, MoveNext, Fields[name].Value).
using System;
using System.Collections.Generic;

namespace ADODB
{
	/// <summary>
	/// These members number 0 to 8 in declaration order, unlike ADO's DataTypeEnum, where adInteger
	/// is 3 and adBigInt is 20.
	/// </summary>
	public enum DataTypeEnum { adEmpty, adInteger, adBigInt, adDouble, adBoolean, adVariant, adDBTimeStamp, adVarWChar, adLongVarWChar }

	public enum FieldAttributeEnum { adFldUnspecified = -1, adFldMayBeNull = 0x40, adFldIsNullable = 0x20 }

	public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly, adOpenKeyset, adOpenDynamic, adOpenStatic }

	public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic, adLockOptimistic, adLockBatchOptimistic }

	public class Field
	{
		private readonly Recordset owner;
		private readonly int index;

		internal Field(Recordset owner, int index, string name, DataTypeEnum type, int definedSize, FieldAttributeEnum attributes)
		{
			this.owner = owner;
			this.index = index;
			Name = name;
			Type = type;
			DefinedSize = definedSize;
			Attributes = attributes;
		}

		public string Name { get; private set; }
		public DataTypeEnum Type { get; private set; }
		public int DefinedSize { get; private set; }
		public FieldAttributeEnum Attributes { get; private set; }

		/// <summary>The value of this field in the current row.</summary>
		public object Value
		{
			get { return owner.CurrentRow()[index]; }
			set { owner.CurrentRow()[index] = value; }
		}
	}

	public class Fields
	{
		private readonly Recordset owner;
		private readonly List<Field> list = new List<Field>();

		internal Fields(Recordset owner)
		{
			this.owner = owner;
		}

		public int Count { get { return list.Count; } }

		public Field this[string name]
		{
			get
			{
				Field field = list.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
				// In this stub a missing name throws IndexOutOfRangeException, whereas ADO raises
				// a COM error.
				if (field == null)
					throw new IndexOutOfRangeException("Item cannot be found in the collection: " + name);
				return field;
			}
		}

		public void Append(string name, DataTypeEnum type, int definedSize = 0,
			FieldAttributeEnum attrib = FieldAttributeEnum.adFldUnspecified, object fieldValue = null)
		{
			if (owner.IsOpen)
				throw new InvalidOperationException("Fields cannot be appended to an open recordset.");
			if (list.Exists(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
				throw new ArgumentException("A field named " + name + " already exists.");
			list.Add(new Field(owner, list.Count, name, type, definedSize, attrib));
		}
	}

	public class Recordset
	{
		private readonly List<object[]> rows = new List<object[]>();
		private int position = -1;

		public Recordset()
		{
			Fields = new Fields(this);
		}

		internal bool IsOpen { get; private set; }

		public Fields Fields { get; private set; }

		public int RecordCount { get { return rows.Count; } }

		public bool EOF { get { return position < 0 || position >= rows.Count; } }

		public void Open(object source = null, object activeConnection = null,
			CursorTypeEnum cursorType = CursorTypeEnum.adOpenUnspecified,
			LockTypeEnum lockType = LockTypeEnum.adLockUnspecified, int options = -1)
		{
			// Every argument is ignored here and the recordset is only marked open, whereas ADO's
			// Open uses the source, connection, cursor type and lock type it is given.
			IsOpen = true;
		}

		public void AddNew(object fieldList = null, object values = null)
		{
			if (!IsOpen)
				throw new InvalidOperationException("The recordset is not open.");
			rows.Add(new object[Fields.Count]);
			position = rows.Count - 1;
		}

		public void Update(object fields = null, object values = null)
		{
			CurrentRow();
		}

		public void MoveFirst()
		{
			position = 0;
		}

		public void MoveNext()
		{
			if (!EOF)
				position++;
		}

		internal object[] CurrentRow()
		{
			if (EOF)
				throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
			return rows[position];
		}
	}

	public class RecordsetClass : Recordset
	{
	}
}
