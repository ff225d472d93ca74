/*
 * One entry from a notification's Users list: a username, an optional show type that overrides the
 * notification's own, and an ignore flag that excludes the user. ReadFromXml fills these from
 * attributes and logs and returns false if a conversion fails.
 */
using System;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;
using SelvaLix.Impl;

namespace SelvaLix.service
{
	public class ASNotificationUser : PelteLinObject
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string sUsername;
		private string sShowType;
		private bool bIgnore;
		
		public string Username {
			get { return sUsername; }
			set { sUsername = value; }
		}
		
		public string ShowType {
			get { return sShowType; }
			set { sShowType = value; }
		}
		
		public bool Ignore {
			get { return bIgnore; }
			set { bIgnore = value; }
		}
		
		public ASNotificationUser()
		{
			bIgnore = false;
			// ReadFromXml overwrites this default with an empty string when the showType attribute
			// is absent, which ASNotification treats as no override.
			sShowType = SelvaLix.service.ShowType.Once;
			sUsername = string.Empty;
		}
		
		public bool ReadFromXml(XmlDocument doc, XmlNode user)
		{
			bool bOk = true;
			
			try
			{
				// Convert.ToBoolean accepts only "true" or "false", so any other text throws.
				// Username and ShowType then keep their defaults and the method returns false.
				this.Ignore = Convert.ToBoolean(XMLSupport.ReadAttribute(doc, user, "ignore", "false", true));
				this.Username = XMLSupport.ReadAttribute(doc, user, "username", string.Empty);
                this.ShowType = XMLSupport.ReadAttribute(doc, user, "showType", string.Empty, true);
			}
			catch (Exception e)
			{
				bOk = false;
				log.Error("ASNotificationUser.ReadFromXml caused an exception:", e);
			}
			
			return bOk;
		}
	}
}
