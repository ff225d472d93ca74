/*
 * Holds one typed column value of a record together with a snapshot of that value as last read or
 * committed, and converts it between string, integer, double, decimal, date and boolean views.
 * Every accessor looks up the datatype in the owning collection's definition at this field's
 * index, then reads or writes only the backing field that datatype uses: booleans and integer-like
 * types share the int field, while double, float and bigint share the double field. readFromRecord
 * fills the current value from a MySqlDataReader row, possibly combining it with the existing
 * value according to the definition's function type, and then copies the result into the snapshot.
 * Changed compares the current value against the snapshot, and resetDataToOrg and setOrgData copy
 * between the two. getQueryString renders the current value as SQL literal text, using an
 * SJDBProperty for the dialect-specific types.
 */
namespace CaltaLia.NET
{

	using System;
	using System.Data;
	using log4net;
	using MySql.Data.MySqlClient;

	/// <summary>
	/// Each instance is bound to one SWDataFields collection and one index into its MyDefs. The
	/// constructor calls init, which throws for an unknown datatype, so a field cannot be built for
	/// a definition whose datatype none of the switches handle.
	/// </summary>
	public class SWDataField
	{
		virtual public int Index
		{
			get
			{
				return fIndex;
			}

		}

		/// <summary>
		/// The getter returns "" whenever the null flag is set, whatever value is stored. The
		/// setter goes through putAsString, so setting a non-empty value also clears the null flag.
		/// </summary>
		virtual public string AsString
		{
			get
			{
				string sRet = _getAsString();
				if (fIsNull)
				{
					sRet = "";
				}
				return sRet;
			}

			set
			{
				putAsString(value);
			}
		}

		/// <summary>
		/// Renders the snapshot value for log output. Dates use the "r" (RFC 1123) pattern here,
		/// unlike _getAsString's "yyyy-MM-dd HH:mm:ss". A null snapshot string gives
		/// "!&lt;NULL&gt;!", but the snapshot null flag is checked last, so "&lt;NULL&gt;" wins
		/// when both apply.
		/// </summary>
		virtual public string OrgValToLog
		{
			get
			{
				string sRet = "";
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
						sRet = fStringValueOrg;
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						sRet = Convert.ToString(fIntValueOrg);
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						if (fIntValueOrg != 0)
						{
							sRet = "true";
						}
						else
						{
							sRet = "false";
						}
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						sRet = Convert.ToString(fDoubleValueOrg);
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						sRet = Convert.ToString(fDecimalValueOrg);
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						// A zero-tick date counts as empty, which matches the value that InitBlock
						// and init assign.
						if (fDateValueOrg.Equals(null) || fDateValueOrg.Ticks == 0)
						{
							sRet = "";
						}
						else
						{
							sRet = fDateValueOrg.ToString("r");
						}
					break;

					case PelteLinException.SWB_DT_BLOB :
						sRet = fStringValueOrg;
					break;

					default:
						throw new PelteLinException("getOrgAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				// The "!<NULL>!" marker distinguishes a null reference from a field flagged as
				// NULL, which is reported as "<NULL>" just below.
				if (sRet == null)
				{
					sRet = "!<NULL>!";
				}
				if (fIsNullOrg)
				{
					sRet = "<NULL>";
				}
				return sRet;
			}

		}


		/// <summary>
		/// Uses the same markers as OrgValToLog, but for the current value and through
		/// _getAsString, so dates appear as "yyyy-MM-dd HH:mm:ss" rather than in RFC 1123 form.
		/// </summary>
		virtual public string ValToLog
		{
			get
			{
				string sRet = "";
				sRet = _getAsString();
				if (sRet == null)
				{
					sRet = "!<NULL>!";
				}
				if (fIsNull)
				{
					sRet = "<NULL>";
				}
				return sRet;
			}

		}

		/// <summary>
		/// String types are parsed with int.Parse, and any failure, such as "12.5" or a null
		/// string, yields 0. Doubles and decimals are cast, which truncates toward zero: 3.9 gives
		/// 3 and -3.9 gives -3. Date types give their tick count cast to int. The null flag forces
		/// 0 after the switch, whatever was computed.
		/// </summary>
		virtual public int AsInteger
		{
			get
			{
				int iRet = 0;
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
					case PelteLinException.SWB_DT_BLOB :
						try
						{
							iRet = int.Parse(fStringValue);
						}
						catch
						{
							iRet = 0;
						}
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						iRet = fIntValue;
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						iRet = fIntValue;
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						iRet = (int) fDoubleValue;
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						iRet = (int) fDecimalValue;
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						if (!fDateValue.Equals(null))
						{
							iRet = (int) fDateValue.Ticks;
						}
						else
						{
							iRet = 0;
						}
					break;

					default:
						throw new PelteLinException("getAsInteger: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				if (fIsNull)
				{
					iRet = 0;
				}
				return iRet;
			}

			set
			{
				putAsInteger(value);
			}
		}

		/// <summary>
		/// String types are parsed with Double.Parse under the current culture, and a failure gives
		/// 0.0. Date types return their tick count as a double. A set null flag forces 0.0.
		/// </summary>
		virtual public double AsDouble
		{
			get
			{
				double fRet = 0.0;
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
					case PelteLinException.SWB_DT_BLOB :
						try
						{
							fRet = System.Double.Parse(fStringValue);
						}
						catch
						{
							fRet = 0.0;
						}
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						fRet = fIntValue;
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						fRet = fIntValue;
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						fRet = fDoubleValue;
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						fRet = Convert.ToDouble(fDecimalValue);
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						if (!fDateValue.Equals(null))
						{
							fRet = fDateValue.Ticks;
						}
						else
						{
							fRet = 0.0;
						}
					break;

					default:
						throw new PelteLinException("getAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				if (fIsNull)
				{
					fRet = 0.0;
				}
				return fRet;
			}

			set
			{
				putAsDouble(value);
			}
		}


		/// <summary>
		/// String types go through Convert.ToDecimal under the current culture, and a parse failure
		/// gives 0. Doubles are converted with Convert.ToDecimal, and dates yield their tick count.
		/// A set null flag forces 0.
		/// </summary>
		virtual public decimal AsDecimal
		{
			get
			{
				decimal cRet = new decimal();
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
					case PelteLinException.SWB_DT_BLOB :
						try
						{
							cRet = Convert.ToDecimal(fStringValue);
						}
						catch
						{
							cRet = 0;
						}
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						cRet = (decimal) fIntValue;
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						cRet = (decimal) fIntValue;
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						cRet = Convert.ToDecimal(fDoubleValue);
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						cRet = fDecimalValue;
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						if (!fDateValue.Equals(null))
						{
							cRet = (decimal) fDateValue.Ticks;
						}
						else
						{
							cRet = 0;
						}
					break;

					default:
						throw new PelteLinException("getAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				if (fIsNull)
				{
					cRet = 0;
				}
				return cRet;
			}

			set
			{
				putAsDecimal(value);
			}
		}


		/// <summary>
		/// Only string-like and date datatypes are handled; every other datatype throws. For date
		/// types the stored DateTime is returned unchanged, and a set null flag replaces it with
		/// the zero-tick value.
		/// </summary>
		virtual public System.DateTime AsDate
		{
			get
			{
				System.DateTime dRet = new System.DateTime((System.Int64) 0);
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
					case PelteLinException.SWB_DT_BLOB :
						try
						{
							// The inner loop makes at most two parse attempts. After the second
							// failure it settles on the zero-tick value instead of throwing.
							int iCnt = 0;
							while (true)
							{
								iCnt ++;
								try
								{
									// The German culture reads numeric dates day first.
									// NoCurrentDateDefault makes a time-only string take the
									// minimum date instead of today's date.
									System.IFormatProvider culture = new System.Globalization.CultureInfo("de-DE", true);
									dRet = System.DateTime.Parse(fStringValue, culture, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
									break;
								}
								catch
								{
									if (iCnt > 1)
									{
										dRet = new System.DateTime((System.Int64) 0);
										break;
									}
								}
							}
						}
						catch
						{
							dRet = new System.DateTime((System.Int64) 0);
						}
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						dRet = fDateValue;
						break;

					default:
						throw new PelteLinException("getAsDate: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				if (fIsNull)
				{
					dRet = new System.DateTime((System.Int64) 0);
				}
				return dRet;
			}

			set
			{
				putAsDate(value);
			}
		}

		/// <summary>
		/// String types count as true only for "true", "t", "j", "ja", "wahr" or "1", compared
		/// case-insensitively after trimming. Note that "on" is not in this list, unlike the one in
		/// putAsString. Numeric types are true when non-zero. Date types fall to the default branch
		/// and throw.
		/// </summary>
		virtual public bool AsBoolean
		{
			get
			{
				bool bRet = false;
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
					case PelteLinException.SWB_DT_BLOB :
						if (fStringValue.Trim().ToUpper().Equals("true".ToUpper()) || fStringValue.Trim().ToUpper().Equals("t".ToUpper()) || fStringValue.Trim().ToUpper().Equals("j".ToUpper()) || fStringValue.Trim().ToUpper().Equals("ja".ToUpper()) || fStringValue.Trim().ToUpper().Equals("wahr".ToUpper()) || fStringValue.Trim().ToUpper().Equals("1".ToUpper()))
						{
							bRet = true;
						}
						else
						{
							bRet = false;
						}
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						if (fIntValue != 0)
						{
							bRet = true;
						}
						else
						{
							bRet = false;
						}
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						if (fIntValue != 0)
						{
							bRet = true;
						}
						else
						{
							bRet = false;
						}
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						if (fDoubleValue != 0.0)
						{
							bRet = true;
						}
						else
						{
							bRet = false;
						}
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						if (fDecimalValue != (decimal) 0)
						{
							bRet = true;
						}
						else
						{
							bRet = false;
						}
					break;

					default:
						throw new PelteLinException("getAsBoolean: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				if (fIsNull)
				{
					bRet = false;
				}
				return bRet;
			}

			set
			{
				putAsBoolean(value);
			}
		}

		/// <summary>
		/// This and the following FromDef properties read the definition entry at Index on every
		/// call. They hold no state of their own.
		/// </summary>
		virtual public string FieldnameFromDef
		{
			get
			{
				return collection.MyDefs[Index].Fieldname;
			}

		}

		virtual public int FieldtypeFromDef
		{
			get
			{
				return collection.MyDefs[Index].Fieldtype;
			}

		}

		virtual public int DatatypeFromDef
		{
			get
			{
				return collection.MyDefs[Index].Datatype;
			}

		}

		virtual public int OrderFromDef
		{
			get
			{
				return collection.MyDefs[Index].Order;
			}

		}

		virtual public bool ReadLockedFromDef
		{
			get
			{
				return collection.MyDefs[Index].ReadLocked;
			}

		}

		virtual public bool WriteLockedFromDef
		{
			get
			{
				return collection.MyDefs[Index].WriteLocked;
			}

		}

		virtual public bool AllowedNULLFromDef
		{
			get
			{
				return collection.MyDefs[Index].AllowedNULL;
			}

		}

		virtual public bool CodedFromDef
		{
			get
			{
				return collection.MyDefs[Index].Coded;
			}

		}

		virtual public int FktTypeFromDef
		{
			get
			{
				return collection.MyDefs[Index].FktType;
			}

		}

		/// <summary>
		/// Setting this flag leaves the stored value untouched. While the flag is set, every As
		/// getter reports the type's empty value instead of the stored value.
		/// </summary>
		virtual public bool Null
		{
			get
			{
				return fIsNull;
			}

			set
			{
				fIsNull = value;
			}
		}

		/// <summary>
		/// Compares the current value with the snapshot according to the datatype, and then lets
		/// the null flags override that result. When both flags are set, the field counts as
		/// unchanged even if the stored values differ: current "abc" and snapshot "" with both
		/// flags true gives false. When only one flag is set, the field counts as changed.
		/// </summary>
		virtual public bool Changed
		{
			get
			{
				bool bRet = false;
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					case PelteLinException.SWB_DT_CODED :
					case PelteLinException.SWB_DT_BLOB :
						// Two non-null strings are compared with ordinal Equals. If either is
						// null, the field counts as changed when the other is not null, so null
						// against "" is a change.
						if (fStringValue != null && fStringValueOrg != null)
						{
							bRet = !fStringValue.Equals(fStringValueOrg);
						}
						else
						{
							bRet = fStringValue != null || fStringValueOrg != null;
						}
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						bRet = !(fIntValue == fIntValueOrg);
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						bRet = !(fIntValue == fIntValueOrg);
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						// Doubles are compared exactly, so a value recomputed as 0.1 + 0.2 differs
						// from a stored 0.3 and reports a change.
						bRet = !(fDoubleValue == fDoubleValueOrg);
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						bRet = fDecimalValue != fDecimalValueOrg;
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						if (!fDateValue.Equals(null) && !fDateValueOrg.Equals(null))
						{
							bRet = !(fDateValue.Ticks == fDateValueOrg.Ticks);
						}
						else
						{
							bRet = fDateValue.Equals(null) == false || fDateValueOrg.Equals(null) == false;
						}
					break;

					default:
						throw new PelteLinException("isChanged: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
				// The null flags are checked last so that they win over the value comparison
				// above.
				if (fIsNull && fIsNullOrg)
				{
					bRet = false;
				}
				else
				{
					if (fIsNull != fIsNullOrg)
					{
						bRet = true;
					}
				}
				return bRet;
			}

		}

		/// <summary>
		/// The owning collection supplies MyDefs. Every accessor indexes into it with fIndex, so
		/// the collection must stay populated for as long as this field is used.
		/// </summary>
		private SWDataFields collection;

		/// <summary>
		/// Starts at -1 until the constructor assigns the real position.
		/// </summary>
		private int fIndex = - 1;
		/// <summary>
		/// Current value. Only the member that matches the datatype is meaningful, and booleans
		/// live in fIntValue as 0 or 1.
		/// </summary>
		private string fStringValue = "";
		private int fIntValue;
		private double fDoubleValue;
		private decimal fDecimalValue;
		private System.DateTime fDateValue;
		/// <summary>
		/// Starts true, so a new field counts as NULL until a read, a put with a non-empty value,
		/// or the Null setter clears it.
		/// </summary>
		private bool fIsNull = true;

		/// <summary>
		/// The snapshot mirrors the current members. readFromRecord and setOrgData write it, and
		/// resetDataToOrg copies it back into the current members.
		/// </summary>
		private string fStringValueOrg = "";
		private int fIntValueOrg;
		private double fDoubleValueOrg;
		private decimal fDecimalValueOrg;
		private System.DateTime fDateValueOrg;
		private bool fIsNullOrg = true;
		/// <summary>
		/// Returns the raw snapshot string, possibly null, without the markers that OrgValToLog
		/// adds.
		/// </summary>
		public virtual string getOrgString()
		{
			return fStringValueOrg;
		}

		/// <summary>
		/// InitBlock runs first to zero both dates. collection and fIndex must be assigned before
		/// init, because init reads MyDefs[Index].
		/// </summary>
		public SWDataField(SWDataFields coll, int theIndex)
		{
			InitBlock();
			collection = coll;
			fIndex = theIndex;
			init();
		}

		/// <summary>
		/// Resets only the current/snapshot pair that the datatype uses. It does not touch the null
		/// flags, so calling it on a loaded field empties the value but keeps the field's NULL
		/// state.
		/// </summary>
		public virtual void init()
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					fStringValue = "";
					fStringValueOrg = "";
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					fIntValue = 0;
					fIntValueOrg = 0;
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					fIntValue = 0;
					fIntValueOrg = 0;
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					fDoubleValue = 0.0;
					fDoubleValueOrg = 0.0;
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					fDecimalValue = new decimal();
					fDecimalValueOrg = new decimal();
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
					fDateValue = new System.DateTime((System.Int64) 0);
					fDateValueOrg = new System.DateTime((System.Int64) 0);
				break;

				default:
					throw new PelteLinException("init: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
		}

		/// <summary>
		/// Shared by all instances, and named after this class through reflection.
		/// </summary>
		private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Searches the reader's schema table for a ColumnName equal to sName, ignoring case. Any
		/// exception is logged and treated as not found, so the caller simply skips the column.
		/// </summary>
		private bool existsFieldInDS(string sName, MySqlDataReader ds)
		{
			bool bRet = false;
			try
			{
				DataTable ColDef;
				ColDef = ds.GetSchemaTable();
				for (int rowIndex = 0; rowIndex < ColDef.Rows.Count; rowIndex++)
				{
					if (Convert.ToString(ColDef.Rows[rowIndex]["ColumnName"]).ToUpper().Equals(sName.ToUpper()))
					{
						bRet = true;
						break;
					}
				}
			}
			catch (System.Exception ex)
			{
				log.Error("Error in SWDataField::existsFieldInDS:" + ex.Message, ex);
			}
			return bRet;
		}

		/// <summary>
		/// Only the direct, direct-change, IO and extern field types are read; for any other field
		/// type the method returns true without touching anything. A read-locked field is skipped
		/// with a warning. An extern field is read only when the reader has a matching column, so a
		/// missing column leaves both value and snapshot as they were. The method returns true on
		/// every path that does not throw.
		/// </summary>
		public virtual bool readFromRecord(MySqlDataReader ds)
		{
			bool bRet = true;
			try
			{
				int iFieldtype = collection.MyDefs[Index].Fieldtype;
				if (iFieldtype == PelteLinException.SWB_DIRECT_FIELD || iFieldtype == PelteLinException.SWB_DIRECT_CHANGE_FIELD || iFieldtype == PelteLinException.SWB_IO_FIELD || iFieldtype == PelteLinException.SWB_EXTERN_FIELD)
				{
					if (!collection.MyDefs[Index].ReadLocked)
					{
						bool bFieldInDS = true;
						if (iFieldtype == PelteLinException.SWB_EXTERN_FIELD)
						{
							bFieldInDS = existsFieldInDS(collection.MyDefs[Index].Fieldname, ds);
						}
						if (bFieldInDS)
						{
							// The null flag comes from the column position, while the value is
							// read by name through the reader's indexer. getIndexOfField returns 0
							// when no name matches, so in that case the first column's null state
							// would be used.
							fIsNull = ds.IsDBNull(getIndexOfField(ds, collection.MyDefs[Index].Fieldname));
							fIsNullOrg = fIsNull;
							switch (collection.MyDefs[Index].Datatype)
							{
								case PelteLinException.SWB_DT_STRING :
								case PelteLinException.SWB_DT_CODED :
								case PelteLinException.SWB_DT_BLOB :
									String iVal;
									if (fIsNull == false)
									{
										iVal = Convert.ToString(ds[collection.MyDefs[Index].Fieldname]);
									}
									else
									{
										iVal = "";
									}
									// Coded fields are unscrambled before trimming, and
									// getQueryString scrambles them again on the way back out.
									if (collection.MyDefs[Index].Coded)
									{
										iVal = SWUtil.unscrambleText(iVal);
									}
									if (iVal != null)
									{
										iVal = iVal.Trim();
									}
									// FktType decides how the read text combines with the current
									// text. Replace overwrites it and add appends it: current "AB"
									// plus a read " C " gives "ABC" after the trim. Every other
									// function type leaves the current text unchanged.
									switch (collection.MyDefs[Index].FktType)
									{
										case PelteLinException.SW_REPLACE_FUNCTION :
											fStringValue = iVal;
										break;

										case PelteLinException.SW_ADD_FUNCTION :
											fStringValue = fStringValue + iVal;
										break;

										case PelteLinException.SW_MULTIP_FUNCTION :
											break;

										case PelteLinException.SW_DIVIDE_FUNCTION :
											break;

										case PelteLinException.SW_OP_NONE :
											break;

									}
									fStringValueOrg = fStringValue;
								break;

								case PelteLinException.SWB_DT_INTEGER :
								case PelteLinException.SWB_DT_SHORTINT :
								case PelteLinException.SWB_DT_AUTOCOUNTER :
								case PelteLinException.SWB_DT_WORD :
									int iValI;
									if (fIsNull == false)
									{
										iValI = Convert.ToInt32(ds[collection.MyDefs[Index].Fieldname]);
									}
									else
									{
										iValI = 0;
									}
									// The read number is combined with the current one. With a
									// current 10 and a read 4, multiply gives 40, divide gives 2
									// (integer division truncates), add gives 14 and subtract
									// gives 6. A zero divisor sets the value to 0 and logs an
									// error instead of throwing.
									switch (collection.MyDefs[Index].FktType)
									{
										case PelteLinException.SW_REPLACE_FUNCTION :
											fIntValue = iValI;
										break;

										case PelteLinException.SW_MULTIP_FUNCTION :
											fIntValue = fIntValue * iValI;
										break;

										case PelteLinException.SW_DIVIDE_FUNCTION :
											if (iValI == 0)
											{
												fIntValue = 0;
												log.Error("Division by Zero! Not raised.");
											}
											else
											{
												fIntValue = fIntValue / iValI;
											}
										break;

										case PelteLinException.SW_ADD_FUNCTION :
											fIntValue = fIntValue + iValI;
										break;

										case PelteLinException.SW_SUBTRACT_FUNCTION :
											fIntValue = fIntValue - iValI;
										break;
									}
									fIntValueOrg = fIntValue;
								break;

								case PelteLinException.SWB_DT_BOOLEAN :
									bool iValB;
									if (fIsNull == false)
									{
										iValB = Convert.ToBoolean(ds[collection.MyDefs[Index].Fieldname]);
									}
									else
									{
										iValB = false;
									}
									// The existing value counts as true only when fIntValue is
									// exactly 1. Multiply acts as AND, divide as XOR and add as
									// OR. Replace keeps the read value, and none discards the read
									// value and keeps the existing one. Example: with an existing
									// 1 and a read false, multiply gives false while divide and
									// add give true.
									switch (collection.MyDefs[Index].FktType)
									{
										case PelteLinException.SW_OP_NONE :
											iValB = fIntValue == 1;
										break;

										case PelteLinException.SW_MULTIP_FUNCTION :
											iValB = fIntValue == 1 && iValB;
										break;

										case PelteLinException.SW_DIVIDE_FUNCTION :
											iValB = fIntValue == 1 ^ iValB;
										break;

										case PelteLinException.SW_ADD_FUNCTION :
											iValB = fIntValue == 1 || iValB;
										break;

										case PelteLinException.SW_REPLACE_FUNCTION :
											break;

									}
									// The boolean result is normalised back to 0 or 1 so that
									// later == 1 checks work.
									if (iValB == false)
									{
										fIntValue = 0;
									}
									else
									{
										fIntValue = 1;
									}
									fIntValueOrg = fIntValue;
								break;

								case PelteLinException.SWB_DT_DOUBLE :
								case PelteLinException.SWB_DT_FLOAT :
								case PelteLinException.SWB_DT_BIGINT :
									double iValF;
									if (fIsNull == false)
									{
										iValF = Convert.ToDouble(ds[collection.MyDefs[Index].Fieldname]);
									}
									else
									{
										iValF = 0;
									}
									switch (collection.MyDefs[Index].FktType)
									{
										case PelteLinException.SW_REPLACE_FUNCTION :
											fDoubleValue = iValF;
										break;

										case PelteLinException.SW_MULTIP_FUNCTION :
											fDoubleValue = fDoubleValue * iValF;
										break;

										case PelteLinException.SW_DIVIDE_FUNCTION :
											if (iValF == 0.0)
											{
												fDoubleValue = 0.0;
												log.Error("Division by Zero! Not raised.");
											}
											else
											{
												fDoubleValue = fDoubleValue / iValF;
											}
										break;

										case PelteLinException.SW_ADD_FUNCTION :
											fDoubleValue = fDoubleValue + iValF;
										break;

										case PelteLinException.SW_SUBTRACT_FUNCTION :
											fDoubleValue = fDoubleValue - iValF;
										break;
									}
									fDoubleValueOrg = fDoubleValue;
								break;

								case PelteLinException.SWB_DT_DECIMAL :
									decimal iValC;
									if (fIsNull == false)
									{
										iValC = Convert.ToDecimal(ds[collection.MyDefs[Index].Fieldname]);
									}
									else
									{
										iValC = 0;
									}
									switch (collection.MyDefs[Index].FktType)
									{
										case PelteLinException.SW_REPLACE_FUNCTION :
											fDecimalValue = iValC;
										break;

										case PelteLinException.SW_MULTIP_FUNCTION :
											fDecimalValue = fDecimalValue * iValC;
										break;

										case PelteLinException.SW_DIVIDE_FUNCTION :
											if (iValC == (decimal) 0)
											{
												fDecimalValue = 0;
												log.Error("Division by Zero! Not raised.");
											}
											else
											{
												fDecimalValue = fDecimalValue / iValC;
											}
										break;

										case PelteLinException.SW_ADD_FUNCTION :
											fDecimalValue = fDecimalValue + iValC;
										break;

										case PelteLinException.SW_SUBTRACT_FUNCTION :
											fDecimalValue = fDecimalValue - iValC;
										break;
									}
									fDecimalValueOrg = fDecimalValue;
								break;

								case PelteLinException.SWB_DT_DATE :
								case PelteLinException.SWB_DT_TIME :
								case PelteLinException.SWB_DT_TIMESTAMP :
									DateTime dVal;
									if (fIsNull == false)
									{
										dVal = Convert.ToDateTime(ds[collection.MyDefs[Index].Fieldname]);
									}
									else
									{
										// A NULL date is read as a fixed non-zero fallback date
										// rather than zero ticks. The field still reports NULL
										// because fIsNull was set above.
										dVal = new System.DateTime(1899, 12, 30, 0, 0, 0, 0);
									}
									// Only replace changes the date; every other function type
									// keeps the current date.
									switch (collection.MyDefs[Index].FktType)
									{
										case PelteLinException.SW_REPLACE_FUNCTION :
											fDateValue = dVal;
										break;

										case PelteLinException.SW_MULTIP_FUNCTION :
											break;

										case PelteLinException.SW_DIVIDE_FUNCTION :
											break;

										case PelteLinException.SW_ADD_FUNCTION :
											break;

										case PelteLinException.SW_SUBTRACT_FUNCTION :
											break;
									}
									// The snapshot is taken after the combination step, so Changed
									// reports false right after a read.
									fDateValueOrg = fDateValue;
								break;

								default:
									throw new PelteLinException("readFromRecord: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
							}
						}
					}
					else
					{
						log.Warn("Field " + collection.MyDefs[Index].Fieldname + " is read locked.");
					}
				}
			}
			catch (Exception ex)
			{
				// Logs which field failed and rethrows, so the caller sees the original exception.
				log.Error("SWDataField.readFromRecord(field " + collection.MyDefs[Index].Fieldname + ") error. Escalating...");
				throw ex;
			}

			return bRet;
		}

		/// <summary>
		/// Builds SQL literal text for this field's current value. A set null flag on a field that
		/// allows NULL always gives "NULL". If NULL is not allowed, the stored value is rendered
		/// instead, for example 0 or an empty string.
		/// </summary>
		public virtual string getQueryString(SJDBProperty dbp)
		{
			string sRet = "";
			if (fIsNull && collection.MyDefs[Index].AllowedNULL == true)
			{
				sRet = "NULL";
			}
			else
			{
				switch (collection.MyDefs[Index].Datatype)
				{
					case PelteLinException.SWB_DT_STRING :
					// A null or empty string on a nullable field becomes "NULL". A null string on
					// a non-nullable field becomes empty, unquoted text. Every other value is
					// quoted after escaping.
					case PelteLinException.SWB_DT_CODED :
						// Is field allowed NULL ?
						// Field is NULL, so insert sql NULL
						// Field is NOT NULL but has ""
						if (fStringValue == null)
						{

							if (collection.MyDefs[Index].AllowedNULL)
							{
								sRet = "NULL";
							}
							else
							{
								sRet = "";
							}
						}
						else
						{
							if (fStringValue.Equals("") && collection.MyDefs[Index].AllowedNULL)
							{
								sRet = "NULL";
							}
							else
							{
								// A coded value is scrambled and never truncated. A plain value is
								// cut to Fieldsize when Fieldsize is positive and smaller than the
								// text's length.
								if (collection.MyDefs[Index].Coded)
								{
									sRet = SWUtil.scrambleText(fStringValue);
								}
								else
								{
									int l = collection.MyDefs[Index].Fieldsize;
									if (l > 0 && l < fStringValue.Length)
									{
										sRet = fStringValue.Substring(0, l);
									}
									else
									{
										sRet = fStringValue;
									}
								}
								// Backslashes are doubled before single quotes are doubled.
								// Example: "O'Neil" with Fieldsize 3 is cut to "O'N" and rendered
								// as 'O''N'.
								sRet = "'" + sRet.Replace("\\", "\\\\").Replace("'", "''") + "'";
							}
						}
					break;

					case PelteLinException.SWB_DT_INTEGER :
					case PelteLinException.SWB_DT_SHORTINT :
					case PelteLinException.SWB_DT_AUTOCOUNTER :
					case PelteLinException.SWB_DT_WORD :
						// Integer-like values are written as plain decimal digits without quotes.
						sRet = Convert.ToString(fIntValue);
					break;

					case PelteLinException.SWB_DT_BOOLEAN :
						// Result of this cast is correct for mysql and posgres - DB Boolean is calles Tiny Integer (1|0) in MYSQL
						sRet = dbp.getSQLBoolean(fIntValue != 0);
					break;

					case PelteLinException.SWB_DT_DOUBLE :
					case PelteLinException.SWB_DT_FLOAT :
					case PelteLinException.SWB_DT_BIGINT :
						// Double and decimal formatting is left to the dialect object so that the
						// separator and notation match the target database.
						sRet = dbp.getSQLDouble(fDoubleValue);
					break;

					case PelteLinException.SWB_DT_DECIMAL :
						sRet = dbp.getSQLDecimal(fDecimalValue);
					break;

					// Follows the same NULL rules as the string case, but BLOB text is never
					// scrambled or truncated.
					case PelteLinException.SWB_DT_BLOB :
						if (fStringValue == null)
						{
							if (collection.MyDefs[Index].AllowedNULL)
							{
								sRet = "NULL";
							}
							else
							{
								sRet = "";
							}
						}
						else
						{
							if (fStringValue.Equals("") && collection.MyDefs[Index].AllowedNULL)
							{
								sRet = "NULL";
							}
							else
							{
								sRet = "'" + fStringValue.Replace("\\", "\\\\").Replace("'", "''") + "'";
							}
						}
					break;

					case PelteLinException.SWB_DT_DATE :
					case PelteLinException.SWB_DT_TIME :
					case PelteLinException.SWB_DT_TIMESTAMP :
						if (fDateValue.Equals(null))
						{
							if (collection.MyDefs[Index].AllowedNULL)
							{
								sRet = "NULL";
							}
							else
							{
								sRet = dbp.getSQLTimestamp(new System.DateTime((System.Int64) 0));
							}
						}
						else
						{
							// A zero-tick date is written as NULL only when the field allows NULL.
							// Otherwise the zero-tick value itself is passed to getSQLTimestamp.
							if (fDateValue.Ticks == 0 && collection.MyDefs[Index].AllowedNULL)
							{
								sRet = "NULL";
							}
							else
							{
								sRet = dbp.getSQLTimestamp(fDateValue);
							}
						}
					break;

					default:
						throw new PelteLinException("getQueryString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
				}
			}

			return sRet;
		}

		/// <summary>
		/// Clears the null flag only when the value differs from the type's empty value, and never
		/// sets the flag. So a NULL field stays NULL after putAsInteger(0) but becomes non-null
		/// after putAsInteger(5); once it is non-null, a later putAsInteger(0) keeps it non-null.
		/// </summary>
		private void setNotNullIfValueIsNotNull()
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					if (fStringValue != null && !fStringValue.Equals(""))
					{
						fIsNull = false;
					}
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					if (fIntValue != 0)
					{
						fIsNull = false;
					}
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					if (fIntValue != 0)
					{
						fIsNull = false;
					}
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					if (fDoubleValue != 0.0)
					{
						fIsNull = false;
					}
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					if (fDecimalValue != (decimal) 0)
					{
						fIsNull = false;
					}
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
					if (!fDateValue.Equals(null))
					{
						if (fDateValue.Ticks != 0)
						{
							fIsNull = false;
						}
					}
				break;

				default:
					throw new PelteLinException("getQueryString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
		}

		/// <summary>
		/// Ignores the null flag; AsString and ValToLog apply their own NULL handling on top of
		/// this.
		/// </summary>
		private string _getAsString()
		{
			string sRet = "";
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					sRet = fStringValue;
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					sRet = Convert.ToString(fIntValue);
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					if (fIntValue != 0)
					{
						sRet = "true";
					}
					else
					{
						sRet = "false";
					}
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					sRet = Convert.ToString(fDoubleValue);
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					sRet = Convert.ToString(fDecimalValue);
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
					if (fDateValue.Equals(null) || fDateValue.Ticks == 0)
					{
						sRet = "";
					}
					else
					{
						// Uses a fixed pattern, so the output does not depend on culture. The
						// numeric branches use Convert.ToString, which follows the current
						// culture.
						sRet = fDateValue.ToString("yyyy-MM-dd HH:mm:ss");
					}
				break;

				default:
					throw new PelteLinException("getAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			return sRet;
		}

		/// <summary>
		/// Converts the text into the datatype's backing field, leaving the snapshot untouched. For
		/// integer-like types an int.Parse failure falls back to the boolean words, so "ja" stores
		/// 1 while "abc" and "" store 0. Double and decimal parse failures store zero. Date text
		/// goes through SWUtil.parseISO.
		/// </summary>
		public virtual void putAsString(string sVal)
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					fStringValue = sVal;
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					try
					{
						fIntValue = int.Parse(sVal);
					}
					catch
					{
						// This word list includes "on", which the AsBoolean getter does not
						// accept.
						if (sVal.Trim().ToUpper().Equals("true".ToUpper()) || sVal.Trim().ToUpper().Equals("t".ToUpper()) || sVal.Trim().ToUpper().Equals("j".ToUpper()) || sVal.Trim().ToUpper().Equals("ja".ToUpper()) || sVal.Trim().ToUpper().Equals("wahr".ToUpper()) || sVal.Trim().ToUpper().Equals("on".ToUpper()) || sVal.Trim().ToUpper().Equals("1".ToUpper()))
						{
							fIntValue = 1;
						}
						else
						{
							fIntValue = 0;
						}
					}
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					if (sVal.Trim().ToUpper().Equals("true".ToUpper()) || sVal.Trim().ToUpper().Equals("t".ToUpper()) || sVal.Trim().ToUpper().Equals("j".ToUpper()) || sVal.Trim().ToUpper().Equals("ja".ToUpper()) || sVal.Trim().ToUpper().Equals("wahr".ToUpper()) || sVal.Trim().ToUpper().Equals("on".ToUpper()) || sVal.Trim().ToUpper().Equals("1".ToUpper()))
					{
						fIntValue = 1;
					}
					else
					{
						fIntValue = 0;
					}
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					try
					{
						fDoubleValue = System.Double.Parse(sVal);
					}
					catch
					{
						fDoubleValue = 0.0;
					}
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					try
					{
						fDecimalValue = Convert.ToDecimal(sVal);
					}
					catch
					{
						fDecimalValue = new decimal();
					}
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
					System.DateTime dVal = new System.DateTime();
					if (fDateValue.Equals(null))
					{
						fDateValue = new System.DateTime((System.Int64) 0);
					}
					dVal = SWUtil.parseISO(sVal);
					fDateValue = dVal;
				break;

				default:
					throw new PelteLinException("putAsString: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			setNotNullIfValueIsNotNull();
		}

		/// <summary>
		/// The explicit flag is applied after the put, so it overrides the automatic clearing:
		/// putAsString("x", true) stores "x" but leaves the field NULL. The same ordering holds for
		/// every two-argument put.
		/// </summary>
		public virtual void putAsString(string sVal, bool isNull)
		{
			putAsString(sVal);
			Null = isNull;
		}

		public virtual void putAsInteger(int iVal)
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					fStringValue = Convert.ToString(iVal);
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					fIntValue = iVal;
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					fIntValue = iVal;
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					fDoubleValue = iVal;
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					fDecimalValue = iVal;
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
					// The integer is taken as a tick count, so putAsInteger(0) stores the
					// zero-tick date, which counts as empty.
					fDateValue = new System.DateTime((System.Int64) iVal);
				break;

				default:
					throw new PelteLinException("putAsInteger: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			setNotNullIfValueIsNotNull();
		}

		public virtual void putAsInteger(int iVal, bool isNull)
		{
			putAsInteger(iVal);
			Null = isNull;
		}

		public virtual void putAsDouble(double fVal)
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					fStringValue = Convert.ToString(fVal);
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					// The cast truncates: 2.7 stores 2. For booleans, 0.5 becomes 0 and so false.
					fIntValue = (int) fVal;
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					fIntValue = (int) fVal;
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					fDoubleValue = fVal;
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					fDecimalValue = Convert.ToDecimal(fVal);
				break;

				// Date types ignore doubles. The stored date is unchanged, and the null flag is
				// cleared only if that date already has non-zero ticks.
				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
				break;

				default:
					throw new PelteLinException("putAsFloat: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			setNotNullIfValueIsNotNull();
		}

		public virtual void putAsDouble(double fVal, bool isNull)
		{
			putAsDouble(fVal);
			Null = isNull;
		}

		public virtual void putAsDecimal(decimal fVal)
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					fStringValue = Convert.ToString(fVal);
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_WORD :
					fIntValue = (int) fVal;
				break;

				case PelteLinException.SWB_DT_BOOLEAN :
					fIntValue = (int) fVal;
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					fDoubleValue = Convert.ToDouble(fVal);
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					fDecimalValue = fVal;
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
				break;

				default:
					throw new PelteLinException("putAsDecimal: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			setNotNullIfValueIsNotNull();
		}

		public virtual void putAsDecimal(decimal fVal, bool isNull)
		{
			putAsDecimal(fVal);
			Null = isNull;
		}

		/// <summary>
		/// String-like types store the date as RFC 1123 text, and date types store it directly.
		/// Numeric and boolean datatypes throw.
		/// </summary>
		public virtual void putAsDate(System.DateTime dtVal)
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_CODED :
				case PelteLinException.SWB_DT_BLOB :
					if (!dtVal.Equals(null))
					{
						fStringValue = dtVal.ToString("r");
					}
					else
					{
						fStringValue = "";
					}
				break;

				case PelteLinException.SWB_DT_DATE :
				case PelteLinException.SWB_DT_TIME :
				case PelteLinException.SWB_DT_TIMESTAMP :
					fDateValue = dtVal;
				break;

				case PelteLinException.SWB_DT_STRING :
					if (!dtVal.Equals(null))
					{
						fStringValue = dtVal.ToString("r");
					}
					else
					{
						fStringValue = "";
					}
				break;

				default:
					throw new PelteLinException("putAsDate: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			setNotNullIfValueIsNotNull();
		}

		public virtual void putAsDate(System.DateTime dtVal, bool isNull)
		{
			putAsDate(dtVal);
			Null = isNull;
		}

		/// <summary>
		/// Stores true as "true", 1, 1.0 or decimal 1 according to the datatype, and date types
		/// throw. Because false maps to the empty value, putAsBoolean(false) does not clear a set
		/// null flag.
		/// </summary>
		public virtual void putAsBoolean(bool bVal)
		{
			switch (collection.MyDefs[Index].Datatype)
			{
				case PelteLinException.SWB_DT_STRING :
				case PelteLinException.SWB_DT_CODED :
					if (bVal)
					{
						fStringValue = "true";
					}
					else
					{
						fStringValue = "false";
					}
				break;

				case PelteLinException.SWB_DT_INTEGER :
				case PelteLinException.SWB_DT_SHORTINT :
				case PelteLinException.SWB_DT_AUTOCOUNTER :
				case PelteLinException.SWB_DT_BOOLEAN :
				case PelteLinException.SWB_DT_WORD :
					if (bVal)
					{
						fIntValue = 1;
					}
					else
					{
						fIntValue = 0;
					}
				break;

				case PelteLinException.SWB_DT_DOUBLE :
				case PelteLinException.SWB_DT_FLOAT :
				case PelteLinException.SWB_DT_BIGINT :
					if (bVal)
					{
						fDoubleValue = 1.0;
					}
					else
					{
						fDoubleValue = 0.0;
					}
				break;

				case PelteLinException.SWB_DT_DECIMAL :
					if (bVal)
					{
						fDecimalValue = new decimal(1);
					}
					else
					{
						fDecimalValue = new decimal();
					}
				break;

				case PelteLinException.SWB_DT_BLOB :
					if (bVal)
					{
						fStringValue = "true";
					}
					else
					{
						fStringValue = "false";
					}
				break;

				default:
					throw new PelteLinException("putAsBoolean: Datatype of field " + collection.MyDefs[Index].Fieldname + " is not supported yet.");
			}
			setNotNullIfValueIsNotNull();
		}

		public virtual void putAsBoolean(bool bVal, bool isNull)
		{
			putAsBoolean(bVal);
			Null = isNull;
		}

		/// <summary>
		/// Copies every snapshot member back, not only the one the datatype uses, and also restores
		/// the null flag, so Changed reports false afterwards.
		/// </summary>
		public virtual void resetDataToOrg()
		{
			fStringValue = fStringValueOrg;
			fIntValue = fIntValueOrg;
			fDoubleValue = fDoubleValueOrg;
			fDecimalValue = fDecimalValueOrg;
			fDateValue = fDateValueOrg;
			fIsNull = fIsNullOrg;
		}

		/// <summary>
		/// Makes the current value the new baseline, so Changed reports false until the next put or
		/// Null assignment.
		/// </summary>
		public virtual void setOrgData()
		{
			fStringValueOrg = fStringValue;
			fIntValueOrg = fIntValue;
			fDoubleValueOrg = fDoubleValue;
			fDecimalValueOrg = fDecimalValue;
			fDateValueOrg = fDateValue;
			fIsNullOrg = fIsNull;

		}
		/// <summary>
		/// Sets both dates to zero ticks before init runs, so date fields start from the value that
		/// the empty-date checks test for.
		/// </summary>
		private void InitBlock()
		{
			fDateValue = new System.DateTime((System.Int64) 0);

			fDateValueOrg = new System.DateTime((System.Int64) 0);
		}

		/// <summary>
		/// Returns the position of the first column whose name matches, ignoring case, and 0 when
		/// none matches.
		/// </summary>
		public int getIndexOfField(MySqlDataReader ds, string fieldname)
		{
			int rv = 0;
			for (int i = 0; i < ds.FieldCount; i++)
			{
				if (ds.GetName(i).ToLower().Equals(fieldname.ToLower()))
				{
					rv = i;
					break;
				}
			}
			return rv;
		}
	}
}
