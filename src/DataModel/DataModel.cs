/*
 * DictItem is an id and name pair read from query rows, with helpers that find items by id in a
 * list or a ComboBox. TableFormat stores per-table field metadata: titles, masks, labels, lengths,
 * types and not-null flags. Its FieldList combines the format's used and unused field lists with a
 * data reader's columns to decide which fields are taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using sql;

namespace DataModel
{
	public class DictItem : Sql.IdObject<DictItem>
	
	{
		public static bool LoadList(string query, List_t results)
		{
			return Sql.LoadList<DictItem>(query, results);
		}
		
		public static DictItem FindItem(uint id, List_t list)
		{
			foreach (DictItem def in list) {
				// Linear search that returns the first match, or null when no id matches.
				if (def.Id == id) return def;
			}
			return null;
		}

		public static string FindName(uint id, List_t list)
		{
			DictItem item = FindItem(id, list);
			if (item != null)  return item.Name;
			return "";
		}

		public static int IndexOf(uint id, ComboBox cob)
		{
			int i = 0;
			// Every item is counted, including ones that are not DictItem, so the result is a real
			// ComboBox index; -1 means not found.
			foreach (object o in cob.Items) {
				DictItem item = o as DictItem;
				if (item != null && item.Id == id) return i;
				++i;
			}
			return -1;
		}

		public static uint IdOf(int index, ComboBox cob)
		{
			// An out-of-range index throws from Items, and an item that is not a DictItem gives 0.
			DictItem item = cob.Items[index] as DictItem;
			if (item != null)  return item.id_;
			return 0;
		}

		public static DictItem Special(uint id, string name)
		{
			// Builds an item directly, without a data reader.
			return new DictItem() { id_ = id, name_ = name };
		}

		String name_ = "";
		public string Name
		{
			get { return name_; }
			set { name_ = value; }
		}
		
		override public bool InitMembers(IDbConnection conn, IDbTransaction tran)
		{
			return true;
		}

		override public bool Read(IDataReader r)
		{
			try {
				// Reads the "id" and "name" columns; an exception from either is swallowed and
				// returned as false.
				Sql.ReadUInt(r, "id", ref id_);
				Sql.ReadString(r, "name", ref name_);
				return true;
			} catch (Exception ) { }
			return false;
		}
	}
	
	public class TableFormat
	{
		public enum Type
		{
			Unknown,
			Integer,
			String,
			Text,
			DateTime,
			Boolean,
			Double
		}
		
		List<string> usedFields_;
		public List<string> UsedFields { get { return usedFields_; } set { usedFields_ = value; } }

		List<string> unUsedFields_;
		public List<string> UnUsedFields {get { return unUsedFields_; }set { unUsedFields_ = value; }}

		string name_ = "";
		string title_ = "";
		
		public TableFormat(string name, string title) { name_ = name; title_ = title; }
		
		public string Name { get { return name_; } set { name_ = value; } }
		public string Title { get { return title_; } set { title_ = value; } }

		Dictionary<string, string> masks_ = new Dictionary<string, string>();
		public Dictionary<string, string> FieldMasks { get { return masks_; } }
		
		Dictionary<string, string> titles_ = new Dictionary<string, string>();
		public void SetFieldTitle(string name, string title) { titles_[name] = title; }
		public string FieldTitle(string name) { if (!titles_.ContainsKey(name)) return null; return titles_[name]; }
		
		Dictionary<string, List<string>> labels_ = new Dictionary<string, List<string>>();
		public bool ContainFieldLabel(string name, string label) { return labels_.ContainsKey(name) && labels_[name].Contains(label); }
		public List<string> FieldLabels(string name) { if (!labels_.ContainsKey(name)) return null; return labels_[name]; }
		public void AddFieldLabel(string name, string label) 
		{
			if (!labels_.ContainsKey(name))  { labels_[name] = new List<string>(); }
			labels_[name].Add(label);
		}
		
		Dictionary<string, uint> lengths_ = new Dictionary<string, uint>();
		public Dictionary<string, uint> FieldLengths { get { return lengths_; } }
		
		Dictionary<string, Type> types_ = new Dictionary<string, Type>();
		public Dictionary<string, Type> FieldTypes { get { return types_; } }
		
		// поля не должны быть null даже в случае mysql null
		List<string> notnull_ = new List<string>();
		/// <summary>
		/// Duplicates are ignored, so each name appears only once.
		/// </summary>
		public void SetNotNullField(string name) { if (!notnull_.Contains(name)) notnull_.Add(name); }
		public bool IsNotNull(string name) {  return notnull_.Contains(name); }
		
		public static List<string> FieldList(IDataReader r, TableFormat format)
		{
			int count = r.FieldCount;
			List<string> flds = format.UsedFields;
			// With no UsedFields, every reader column is taken in order. For example, columns id,
			// name, date with UnUsedFields [date] give [id, name].
			if (flds == null) {
				flds = new List<string>();
				for (int i = 0; i < count; ++i) {
					flds.Add(r.GetName(i));
				}
			}
			// When UsedFields is set, the removals act on that same list object, so the format's
			// UsedFields loses these names too.
			if (format.UnUsedFields != null) {
				foreach (string unused in format.UnUsedFields) {
					flds.Remove(unused);
				}
			}
			
			return flds;
		}
	}
}
