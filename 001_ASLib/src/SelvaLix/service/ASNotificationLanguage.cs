/*
 * Holds one language's title and text for a notification, read from a Language element. The
 * LanguageCode setter accepts only codes found in LanguageCollection.Languages and throws
 * otherwise, so ReadFromXml logs and returns false when the code attribute is missing or unknown.
 */
using System;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;
using SelvaLix.Impl;

namespace SelvaLix.service
{
	public class ASNotificationLanguage : PelteLinObject
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string sLanguageCode;
		private string sTitle;
    	private string sNotificationText;

		public string LanguageCode {
			get { return sLanguageCode; }
			set {
				// The field is cleared first, so a rejected value leaves the code empty rather
				// than keeping the previous one. The match is exact and case-sensitive.
				sLanguageCode = string.Empty;
				foreach(Language lang in LanguageCollection.Languages) {
					if (lang.Code == value) {
						sLanguageCode = value;
						break;
					}
				}
				if (string.IsNullOrEmpty(sLanguageCode)) {
					throw new Exception("Unknown language code: " + value);
				}
			}
		}
		
		public string Title {
			get { return sTitle; }
			set { sTitle = value; }
		}
		
		public string NotificationText {
			get { return sNotificationText; }
			set { sNotificationText = value; }
		}
		
		public ASNotificationLanguage()
		{
			sLanguageCode = string.Empty;
			sTitle = string.Empty;
			sNotificationText = string.Empty;
		}
		
		public bool ReadFromXml(XmlDocument doc, XmlNode lang, XmlNamespaceManager nsManager)
		{
			bool bOk = true;
			
			try
			{
				// The code is read first; if it throws, Title and NotificationText are not read
				// and keep their defaults.
				this.LanguageCode = XMLSupport.ReadAttribute(doc, lang, "code", string.Empty);
                this.Title = XMLSupport.ReadNode(doc, lang, "n:Title", string.Empty, nsManager);
                this.NotificationText = XMLSupport.ReadNode(doc, lang, "n:NotificationText", string.Empty, nsManager);
			}
			catch (Exception e)
			{
				bOk = false;
				log.Error("ASNotificationLanguage.ReadFromXml caused an exception:", e);
			}
			
			return bOk;
		}
	}
}
