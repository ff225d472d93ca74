using System;
using System.Collections.Generic;
using System.Text;
using MySql.Data.MySqlClient;

namespace CaltaLia.NET
{
	/// <summary>
	/// The fields of one PelteLinObject, one SWDataField per definition of MyDefs.
	/// </summary>
	public class SWDataFields : List<SWDataField>
	{
		/// <summary>
		/// Each SWDataField is created with this collection and its index, so fields and
		/// definitions must stay in the same order and count.
		/// </summary>
		private SWDataFieldDefs myDefs;
		private PelteLinObject myObject;

		public SWDataFields(SWDataFieldDefs defs)
		{
			myDefs = defs;
		}

		/// <summary>
		/// the definitions of the fields
		/// </summary>
		public SWDataFieldDefs MyDefs
		{
			get
			{
				return myDefs;
			}
		}

		/// <summary>
		/// the object that owns the fields
		/// </summary>
		public PelteLinObject Object
		{
			get
			{
				return myObject;
			}
			set
			{
				myObject = value;
			}
		}

		/// <summary>
		/// value of the ID field (Fieldtype SWB_IO_FIELD) as string, "" if there is none
		/// </summary>
		public string ID
		{
			get
			{
				SWDataField fld = getIDField();
				return fld == null ? "" : fld.AsString;
			}
		}

		/// <summary>
		/// creates a field for every definition
		/// </summary>
		public void createAll()
		{
			// Clearing first keeps a second call from duplicating fields.
			Clear();
			for (int i = 0; i < myDefs.Count; i++)
			{
				Add(new SWDataField(this, i));
			}
		}

		public void readFromRecord(MySqlDataReader ds)
		{
			foreach (SWDataField fld in this)
			{
				fld.readFromRecord(ds);
			}
		}

		public bool hasChanges()
		{
			foreach (SWDataField fld in this)
			{
				if (fld.Changed) return true;
			}
			return false;
		}

		public void setStringField(string name, string val)
		{
			// getItemByName returns null for an unknown name, so this throws
			// NullReferenceException, unlike the fieldVal* readers, which fall back to a default.
			getItemByName(name).putAsString(val);
		}

		public void setDateField(string name, DateTime val)
		{
			getItemByName(name).putAsDate(val);
		}

		/// <summary>
		/// builds the INSERT of all fields that are written.
		/// An ID field without a value is left to the database and its new value selected as column "id".
		/// </summary>
		/// <returns>0: plain insert, 1: insert that selects the new id, -1: no fields</returns>
		public int buildInsertStmt(SJDBProperty dbp, string table, ref string sql)
		{
			StringBuilder names = new StringBuilder();
			StringBuilder values = new StringBuilder();
			bool selectID = false;
			foreach (SWDataField fld in this)
			{
				if (!isWritten(fld)) continue;
				// An ID of 0 is left out so the database assigns it. The return value 1 tells the
				// caller to read column "id" and store it, for example with valueToIDField.
				if (fld.FieldtypeFromDef == PelteLinException.SWB_IO_FIELD && fld.AsInteger == 0)
				{
					selectID = true;
					continue;
				}
				names.Append(names.Length == 0 ? "" : ", ").Append(fld.FieldnameFromDef);
				values.Append(values.Length == 0 ? "" : ", ").Append(fld.getQueryString(dbp));
			}
			// On -1, sql is left as the caller passed it.
			if (names.Length == 0) return -1;
			sql = "INSERT INTO " + table + " (" + names + ") VALUES (" + values + ")";
			if (selectID)
			{
				sql += "; SELECT LAST_INSERT_ID() AS id";
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// builds the UPDATE of the changed fields, "" if none changed
		/// </summary>
		public string buildUpdateStmt(SJDBProperty dbp, string table)
		{
			StringBuilder sets = new StringBuilder();
			foreach (SWDataField fld in this)
			{
				// The ID is never in SET because it is the WHERE condition. Unchanged fields are
				// skipped, so only modified columns are written.
				if (!isWritten(fld) || fld.FieldtypeFromDef == PelteLinException.SWB_IO_FIELD || !fld.Changed) continue;
				sets.Append(sets.Length == 0 ? "" : ", ").Append(fld.FieldnameFromDef).Append(" = ").Append(fld.getQueryString(dbp));
			}
			// With "" nothing should be executed, and the ID field is not required.
			if (sets.Length == 0) return "";
			return "UPDATE " + table + " SET " + sets + " WHERE " + getPKString(dbp);
		}

		/// <summary>
		/// the condition on the ID field
		/// </summary>
		public string getPKString(SJDBProperty dbp)
		{
			SWDataField fld = getIDField();
			if (fld == null) throw new PelteLinException("getPKString: no ID field in " + myDefs.Tablename + ".");
			return fld.FieldnameFromDef + " = " + fld.getQueryString(dbp);
		}

		public void valueToIDField(int id)
		{
			// Throws NullReferenceException when the definitions have no ID field.
			getIDField().putAsInteger(id);
		}

		/// <summary>
		/// field by name (case insensitive), null if there is none
		/// </summary>
		public SWDataField getItemByName(string name)
		{
			foreach (SWDataField fld in this)
			{
				// The first match wins if two definitions share a name.
				if (string.Compare(fld.FieldnameFromDef, name, true) == 0) return fld;
			}
			return null;
		}

		public string fieldValString(string name, string def)
		{
			SWDataField fld = getItemByName(name);
			// The default is returned both for an unknown name and for a database NULL.
			return (fld == null || fld.Null) ? def : fld.AsString;
		}

		public DateTime fieldValDate(string name, DateTime def)
		{
			SWDataField fld = getItemByName(name);
			return (fld == null || fld.Null) ? def : fld.AsDate;
		}

		public double fieldValDouble(string name, double def)
		{
			SWDataField fld = getItemByName(name);
			return (fld == null || fld.Null) ? def : fld.AsDouble;
		}

		public decimal fieldValDecimal(string name, decimal def)
		{
			SWDataField fld = getItemByName(name);
			return (fld == null || fld.Null) ? def : fld.AsDecimal;
		}

		public bool fieldValBoolean(string name, bool def)
		{
			SWDataField fld = getItemByName(name);
			return (fld == null || fld.Null) ? def : fld.AsBoolean;
		}

		public int fieldValInteger(string name, int def)
		{
			SWDataField fld = getItemByName(name);
			return (fld == null || fld.Null) ? def : fld.AsInteger;
		}

		/// <summary>
		/// This takes the current values as the originals that Changed and resetData compare
		/// against and restore.
		/// </summary>
		public void setOrgData()
		{
			foreach (SWDataField fld in this)
			{
				fld.setOrgData();
			}
		}

		public void resetData()
		{
			foreach (SWDataField fld in this)
			{
				fld.resetDataToOrg();
			}
		}

		public string getValuesToLog(bool showOrg)
		{
			StringBuilder sb = new StringBuilder();
			foreach (SWDataField fld in this)
			{
				sb.Append("  ").Append(fld.FieldnameFromDef).Append(" = ").Append(fld.ValToLog);
				if (showOrg) sb.Append(" (org: ").Append(fld.OrgValToLog).Append(")");
				sb.Append("\n");
			}
			return sb.ToString();
		}

		private SWDataField getIDField()
		{
			foreach (SWDataField fld in this)
			{
				if (fld.FieldtypeFromDef == PelteLinException.SWB_IO_FIELD) return fld;
			}
			return null;
		}

		private static bool isWritten(SWDataField fld)
		{
			// Extern and write-locked fields never appear in an INSERT or an UPDATE.
			return fld.FieldtypeFromDef != PelteLinException.SWB_EXTERN_FIELD && !fld.WriteLockedFromDef;
		}
	}
}
