// Stands in for the ADODB COM library's Recordset / RecordsetClass, Fields and Field: rows kept in a
// DataTable, filled from a SqlClient reader (Connection.Execute) or built unbound from appended
// fields, and saved in ADO's persisted XML rowset form.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;

namespace ADODB
{
    public class Field
    {
        private readonly Recordset _recordset;
        internal readonly int Index;
        internal readonly string Name;
        internal readonly DataTypeEnum Type;
        internal readonly int DefinedSize;
        internal readonly FieldAttributeEnum Attributes;
        internal int Precision;
        internal int NumericScale;

        internal Field(Recordset recordset, int index, string name, DataTypeEnum type, int definedSize, FieldAttributeEnum attributes)
        {
            _recordset = recordset;
            Index = index;
            Name = name;
            Type = type;
            DefinedSize = definedSize;
            Attributes = attributes;
        }

        /// <summary>The field's value in the current record (DBNull for null).</summary>
        public object Value
        {
            get { return _recordset.Table.Rows[_recordset.Position][Index]; }
            set { _recordset.Table.Rows[_recordset.Position][Index] = value ?? DBNull.Value; }
        }
    }

    public class Fields
    {
        private readonly Recordset _recordset;
        internal readonly List<Field> List = new List<Field>();

        internal Fields(Recordset recordset)
        {
            _recordset = recordset;
        }

        /// <summary>A field by position or by name (any case).</summary>
        public Field this[object Index]
        {
            get
            {
                string name = Index as string;
                if (name == null)
                {
                    return List[Convert.ToInt32(Index)];
                }
                Field field = List.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                {
                    throw new IndexOutOfRangeException("Item cannot be found in the collection: " + name);
                }
                return field;
            }
        }

        public void _Append(string Name, DataTypeEnum Type, int DefinedSize, FieldAttributeEnum Attrib)
        {
            List.Add(new Field(_recordset, List.Count, Name, Type, DefinedSize, Attrib));
        }
    }

    public class Recordset
    {
        private const string NsS = "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882";
        private const string NsDt = "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882";
        private const string NsRs = "urn:schemas-microsoft-com:rowset";
        private const string NsZ = "#RowsetSchema";

        // Each ADO type with the .NET type its values take, its persisted dt:type and its fixed
        // size (0 for variable length). A .NET type maps back to the first entry that names it.
        private static readonly (DataTypeEnum Ado, Type Clr, string Xml, int Size)[] Types =
        {
            (DataTypeEnum.adInteger, typeof(int), "int", 4),
            (DataTypeEnum.adSmallInt, typeof(short), "i2", 2),
            (DataTypeEnum.adTinyInt, typeof(sbyte), "i1", 1),
            (DataTypeEnum.adUnsignedTinyInt, typeof(byte), "ui1", 1),
            (DataTypeEnum.adBigInt, typeof(long), "i8", 8),
            (DataTypeEnum.adBoolean, typeof(bool), "boolean", 2),
            (DataTypeEnum.adDouble, typeof(double), "float", 8),
            (DataTypeEnum.adSingle, typeof(float), "r4", 4),
            (DataTypeEnum.adNumeric, typeof(decimal), "number", 19),
            (DataTypeEnum.adDecimal, typeof(decimal), "number", 19),
            (DataTypeEnum.adCurrency, typeof(decimal), "number", 8),
            (DataTypeEnum.adDBTimeStamp, typeof(DateTime), "dateTime", 16),
            (DataTypeEnum.adDate, typeof(DateTime), "dateTime", 8),
            (DataTypeEnum.adDBDate, typeof(DateTime), "date", 6),
            (DataTypeEnum.adGUID, typeof(Guid), "uuid", 16),
            (DataTypeEnum.adVarWChar, typeof(string), "string", 0),
            (DataTypeEnum.adWChar, typeof(string), "string", 0),
            (DataTypeEnum.adVarChar, typeof(string), "string", 0),
            (DataTypeEnum.adChar, typeof(string), "string", 0),
            (DataTypeEnum.adLongVarWChar, typeof(string), "string", 0),
            (DataTypeEnum.adLongVarChar, typeof(string), "string", 0),
            (DataTypeEnum.adBSTR, typeof(string), "string", 0),
            (DataTypeEnum.adVarBinary, typeof(byte[]), "bin.hex", 0),
            (DataTypeEnum.adBinary, typeof(byte[]), "bin.hex", 0),
            (DataTypeEnum.adLongVarBinary, typeof(byte[]), "bin.hex", 0)
        };

        internal DataTable Table;
        internal int Position = -1;

        public Recordset()
        {
            Fields = new Fields(this);
        }

        public Fields Fields { get; private set; }

        /// <summary>Opens an unbound (disconnected) recordset over the appended fields.</summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            // ADO's Open also accepts SQL text, a table name or a command as Source, with a
            // connection, and fetches rows. This stub throws for any Source other than null or
            // Missing, so only fields appended beforehand can be opened.
            if (Source != null && !(Source is Missing))
            {
                throw new NotSupportedException("Only an unbound recordset over appended fields can be opened here.");
            }
            Table = new DataTable();
            foreach (Field field in Fields.List)
            {
                Table.Columns.Add(string.Empty, TypeOf(field.Type).Clr);
            }
            Position = -1;
        }

        /// <summary>Adds an empty record and makes it the current one.</summary>
        public void AddNew(object FieldList, object Values)
        {
            // FieldList and Values are ignored here, whereas ADO's AddNew writes the given values
            // into the new record. With this stub, each value has to be set through Field.Value
            // afterwards.
            Table.Rows.Add(Table.NewRow());
            Position = Table.Rows.Count - 1;
        }

        public void Close()
        {
            Table = null;
            Position = -1;
        }

        /// <summary>Fills the fields and records from a reader; the first record is current.</summary>
        internal void Load(DbDataReader reader)
        {
            if (reader.FieldCount == 0)
            {
                return;
            }
            DataTable schema = reader.GetSchemaTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                DataRow column = schema.Rows[i];
                Type clr = reader.GetFieldType(i);
                // The first entry of Types for the column's .NET type decides the ADO type. Every
                // string column becomes adVarWChar and every decimal adNumeric, where ADO over SQL
                // Server reports varchar as adVarChar and money as adCurrency. A .NET type not
                // listed, such as TimeSpan, finds the default tuple with Ado 0 and falls back to
                // adVarWChar.
                DataTypeEnum type = Array.Find(Types, t => t.Clr == clr).Ado;
                if (type == 0)
                {
                    type = DataTypeEnum.adVarWChar;
                }
                FieldAttributeEnum attributes = false.Equals(column["AllowDBNull"]) ? 0 : FieldAttributeEnum.adFldIsNullable | FieldAttributeEnum.adFldMayBeNull;
                Fields._Append(reader.GetName(i), type, column["ColumnSize"] is int ? (int)column["ColumnSize"] : -1, attributes);
                Fields.List[i].Precision = column["NumericPrecision"] is short ? (short)column["NumericPrecision"] : 0;
                Fields.List[i].NumericScale = column["NumericScale"] is short ? (short)column["NumericScale"] : 0;
            }
            Open(Missing.Value, Missing.Value, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, -1);
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                Table.Rows.Add(values);
            }
            Position = Table.Rows.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// Writes the recordset to a file in ADO's persisted XML form: the root xml element, the
        /// s:Schema with one s:AttributeType (and its s:datatype) per field, then rs:data with one
        /// z:row per record, where a null value has no attribute.
        /// </summary>
        public void Save(object Destination, PersistFormatEnum PersistFormat)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            // PersistFormat is ignored and XML is always written, whereas ADO's default
            // adPersistADTG writes a binary form. Destination is always taken as a file name, so
            // an ADO Stream object is not written to here.
            using (XmlWriter writer = XmlWriter.Create(Convert.ToString(Destination), settings))
            {
                writer.WriteStartElement("xml");
                writer.WriteAttributeString("xmlns", "s", null, NsS);
                writer.WriteAttributeString("xmlns", "dt", null, NsDt);
                writer.WriteAttributeString("xmlns", "rs", null, NsRs);
                writer.WriteAttributeString("xmlns", "z", null, NsZ);
                writer.WriteStartElement("s", "Schema", NsS);
                writer.WriteAttributeString("id", "RowsetSchema");
                writer.WriteStartElement("s", "ElementType", NsS);
                writer.WriteAttributeString("name", "row");
                writer.WriteAttributeString("content", "eltOnly");
                foreach (Field field in Fields.List)
                {
                    WriteAttributeType(writer, field);
                }
                writer.WriteStartElement("s", "extends", NsS);
                writer.WriteAttributeString("type", "rs:rowbase");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("rs", "data", NsRs);
                if (Table != null)
                {
                    foreach (DataRow row in Table.Rows)
                    {
                        writer.WriteStartElement("z", "row", NsZ);
                        foreach (Field field in Fields.List)
                        {
                            if (!row.IsNull(field.Index))
                            {
                                writer.WriteAttributeString(XmlConvert.EncodeLocalName(field.Name), ToXmlValue(row[field.Index]));
                            }
                        }
                        writer.WriteEndElement();
                    }
                }
                writer.WriteFullEndElement();
                writer.WriteEndElement();
            }
        }

        private static void WriteAttributeType(XmlWriter writer, Field field)
        {
            var type = TypeOf(field.Type);
            bool nullable = (field.Attributes & (FieldAttributeEnum.adFldIsNullable | FieldAttributeEnum.adFldMayBeNull)) != 0;
            int maxLength = type.Size > 0 ? type.Size : (field.DefinedSize > 0 ? field.DefinedSize : int.MaxValue);
            string name = XmlConvert.EncodeLocalName(field.Name);
            writer.WriteStartElement("s", "AttributeType", NsS);
            writer.WriteAttributeString("name", name);
            if (name != field.Name)
            {
                writer.WriteAttributeString("rs", "name", NsRs, field.Name);
            }
            writer.WriteAttributeString("rs", "number", NsRs, (field.Index + 1).ToString(CultureInfo.InvariantCulture));
            if (nullable)
            {
                writer.WriteAttributeString("rs", "nullable", NsRs, "true");
            }
            writer.WriteAttributeString("rs", "writeunknown", NsRs, "true");
            writer.WriteStartElement("s", "datatype", NsS);
            writer.WriteAttributeString("dt", "type", NsDt, type.Xml);
            writer.WriteAttributeString("dt", "maxlength", NsDt, maxLength.ToString(CultureInfo.InvariantCulture));
            if (type.Xml == "number" && field.Precision > 0)
            {
                writer.WriteAttributeString("rs", "scale", NsRs, field.NumericScale.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("rs", "precision", NsRs, field.Precision.ToString(CultureInfo.InvariantCulture));
            }
            if (type.Size > 0)
            {
                writer.WriteAttributeString("rs", "fixedlength", NsRs, "true");
            }
            if (maxLength == int.MaxValue)
            {
                writer.WriteAttributeString("rs", "long", NsRs, "true");
            }
            writer.WriteAttributeString("rs", "maybenull", NsRs, nullable ? "true" : "false");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static (DataTypeEnum Ado, Type Clr, string Xml, int Size) TypeOf(DataTypeEnum type)
        {
            foreach (var entry in Types)
            {
                if (entry.Ado == type)
                {
                    return entry;
                }
            }
            throw new NotSupportedException("Data type " + type + " is not supported here.");
        }

        private static string ToXmlValue(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.FFF", CultureInfo.InvariantCulture);
            }
            if (value is byte[])
            {
                return BitConverter.ToString((byte[])value).Replace("-", string.Empty);
            }
            if (value is Guid)
            {
                return ((Guid)value).ToString("B").ToUpperInvariant();
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class RecordsetClass : Recordset
    {
    }
}
