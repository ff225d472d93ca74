/*
 * A list of ALGkey objects loaded from every ActKey element of an XML file. getAndProtocollAllKeys
 * turns the list into one semicolon-separated string and registers each key with a DataWorker as
 * an unacknowledged answer key, and returnAndProtocollAnswerKeys wraps that call and also records
 * the install code type on the request. Methods report status as int codes, with 0 meaning
 * success.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;

using log4net;
using CaltaLia.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// Represents a list of ALGKeys.
	/// </summary>
	public class ALGkeys : ArrayList
	{
		// process variables
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		// constructor
		public ALGkeys()
		{ }
		
		/// <summary>
		/// Returns 0 on success. It returns 3017 if no ActKey element exists or if none could be
		/// kept, 3002 if loading throws, and otherwise the code of the last entry that failed to
		/// read.
		/// </summary>
		public int readFromXML(string filename)
		{
			int retVal = 0;
			try 
			{
				XmlDocument xDoc = new XmlDocument();
				if (xDoc != null)
				{
					xDoc.XmlResolver = null;
					// The list is cleared before loading, so a file that fails to load leaves the
					// list empty rather than holding the old keys.
					this.Clear();
					xDoc.Load(filename);
					log.Debug("ALGkeys-file '" + filename + "' successfully opened...");
				
					XmlNodeList akList = xDoc.GetElementsByTagName("ActKey");
					if (akList.Count != 0) 
					{
						log.Debug("Reading " + Convert.ToString(akList.Count) + " ActKeys...");
						for (int idx = 0; idx < akList.Count; idx++)
						{// items as defined in the first loop
							ALGkey akey = new ALGkey();

							// An entry that fails is skipped and its code is remembered, and the
							// loop continues. For example, three entries where the second fails
							// give two keys and retVal 3002.
							int tmpRetVal = akey.readFromNodeList(akList.Item(idx));
							if (tmpRetVal != 0)
							{
								log.Warn("Reading of ALGkey failed with " + Convert.ToString(tmpRetVal));
								retVal = tmpRetVal;
							}
							else
							{
								this.Add(akey);
							}
						}

						// 3017 is set only when no entry failed and nothing was added. A read
						// failure keeps its own code even if the list ends up empty.
						if (retVal == 0 && this.Count == 0)
							retVal = 3017;
					}
					else
					{
						retVal = 3017;
					}
				} 
				else 
				{
					retVal = 3016; 
				}
			} 
			catch (Exception e) 
			{
				log.Error("Error in readFromXML",e);
				retVal = 3002;
			}
			return retVal;
		}

		/// <summary>
		/// Starts keys from an empty string. The install code type is set on the request even when
		/// key collection reports an error, because getAndProtocollAllKeys catches its own
		/// exceptions. Only an exception from that assignment produces 3999.
		/// </summary>
		public int returnAndProtocollAnswerKeys(DataWorker dw, int usedInstcodeType, ref string keys)
		{
            log.Debug("Protocolling answer keys...");
			int retVal = 0;
			keys = "";
			try
			{
				retVal = getAndProtocollAllKeys(dw, ref keys);
                dw.req_bo.request.UsedInstcodeType = usedInstcodeType;
			}
			catch (Exception e)
			{
				log.Error("Protocolling answer keys failed", e);
				retVal = 3999;
			}

			return retVal;
		}

		/// <summary>
		/// Appends to whatever keys already holds, in the form key;module pairs joined by ";". For
		/// example, keys K1/M1 and K2/M2 give "K1;M1;K2;M2". On an exception, the keys already
		/// registered with dw stay registered, keys holds the partial string, and 3999 is returned.
		/// </summary>
		public int getAndProtocollAllKeys(DataWorker dw, ref string keys)
		{
			int retVal = 0;
			try
			{
				foreach (ALGkey key in this)
				{
					if (!keys.Equals(""))
						keys = keys + ";";
					keys = keys + key.TheKey + ";" + key.ModuleID;

					dw.addUnacknowledgedAnswerKey(key.TheKey, key.KeyType);
				}
			}
			catch (Exception e)
			{
				log.Error("getAndProtocollAllKeys() failed.", e);
				retVal = 3999;
			}
			return retVal;
		}

		public void logAll()
		{
            log.Debug("ALGALGALG All " + Convert.ToString(this.Count) + " ALGkeys:");
			int i = 0;
			foreach (ALGkey key in this)
			{
				// Entries are numbered from 0 in list order.
				key.logMe(i++);
			}
		}
	}
}
