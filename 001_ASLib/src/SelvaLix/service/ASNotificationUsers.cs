/*
 * Collection of ASNotificationUser entries plus an All flag that says whether a notification
 * targets every user. ReadFromXml reads All from the Users element, defaulting to true when the
 * attribute is absent, and then adds one entry per User child. ASNotification looks the current
 * user up with the string indexer and combines the result with All.
 */
using System;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;
using SelvaLix.Impl;

namespace SelvaLix.service
{
	public class ASNotificationUsers : PelteLinObjects
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Stays false until ReadFromXml reads the attribute.
		/// </summary>
		private bool bAll;
		
		public bool All
		{
			get { return bAll; }
			set { bAll = value; }
		}
		
		public new ASNotificationUser this[int index] {
			get { return base[index] as ASNotificationUser; }
			set { base[index] = value; }
		}
		
		/// <summary>
		/// Exact, case-sensitive match on Username that returns the first hit or null; the setter
		/// replaces the first hit only and adds nothing.
		/// </summary>
		public ASNotificationUser this[string username]
		{
			get
			{
				for (int i = 0; i < this.Count; i++) { 
					if (this[i].Username == username)
						return this[i];
				}
				return null;
			}
			set
			{
				for (int i = 0; i < this.Count; i++) { 
					if (this[i].Username == username) {
						this[i] = value; return;
					}
				}
			}
		}

		public ASNotificationUsers() : base(new ASNotificationUser().GetType())
		{
			bAll = false;
		}
		
		public bool ReadFromXml(XmlDocument doc, XmlNode users, XmlNamespaceManager nsManager)
		{
			bool bOk = true;
			
			try
			{
				this.All = Convert.ToBoolean(XMLSupport.ReadAttribute(doc, users, "all", "true"));

		  	  	XmlNodeList nodes;
				nodes = users.SelectNodes("n:User", nsManager);
				foreach (XmlNode node in nodes)
		        {
					ASNotificationUser user = new ASNotificationUser();
					// The entry's own result is ignored, so an entry that failed to convert is
					// still added with whatever fields were already set.
					user.ReadFromXml(doc, node);
					this.Add(user);
		        }
			}
			catch (Exception e)
			{
				bOk = false;
				log.Error("ASNotificationUsers.ReadFromXml caused an exception:", e);
			}
			
			return bOk;
		}
		
		/// <summary>
		/// Uses the same exact, case-sensitive test as the string indexer.
		/// </summary>
		public bool Contains(string username)
		{
			foreach (ASNotificationUser user in this)
				if (user.Username == username)
					return true;
			
			return false;
		}
	}
	
	public class ShowType 
	{
		/// <summary>
		/// Once is the default show type given to each new ASNotificationUser.
		/// </summary>
		public const string Once = "once";
		public const string Always = "always";
		public const string Denieable = "deniable";
	}
}
