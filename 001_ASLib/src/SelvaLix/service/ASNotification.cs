/*
 * Decides, for one user, whether a single notification element from the notification XML is due,
 * and loads its details if so. ReadFromXml applies its checks in order: the active date window,
 * the admin-only flag, the per-user list read into Users, and then a count query on
 * tblUserNotification that depends on the show type. Project names and language texts are read
 * only after all of these pass, and when texts are present at least one must match the user's
 * language or English. A false result tells the caller to drop the notification; exceptions are
 * logged and also give false.
 */
using System;
using System.Collections;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.Impl;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.service
{
	public class ASNotification : PelteLinObject
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// These values are matched in the switch in ReadFromXml; a user entry's own show type can
		/// replace the notification's value before that switch runs.
		/// </summary>
		public const string ShowType_Once = "once";
		public const string ShowType_Always = "always";
		public const string ShowType_Rejectable = "rejectable";

		private bool bAdminOnly;
		private string sId;
		private string sShowType;
		private DateTime dtNotifyFrom;
		private DateTime dtNotifyTo;
		private bool bDisableProjectUpload;

		private ArrayList alProjects;

		private ASNotificationUsers users;
		private ASNotificationLanguages languages;

		public string Id {
			get { return sId; }
			set { sId = value; }
		}

		public string ShowType {
			get { return sShowType; }
			set { sShowType = value; }
		}

		public bool AdminOnly {
			get { return bAdminOnly; }
			set { bAdminOnly = value; }
		}

		public DateTime NotifyFrom {
			get { return dtNotifyFrom; }
			set { dtNotifyFrom = value; }
		}

		public DateTime NotifyTo
		{
			get { return dtNotifyTo; }
			set { dtNotifyTo = value; }
		}

		public bool DisableProjectUpload {
			get { return bDisableProjectUpload; }
			set { bDisableProjectUpload = value; }
		}

		public ArrayList Projects {
			get { return alProjects; }
			set { alProjects = value; }
		}

		public ASNotificationUsers Users {
			get { return users; }
			set { users = value; }
		}
		
		public ASNotificationLanguages Languages {
			get { return languages; }
			set { languages = value; }
		}
		
		public ASNotification()
		{
			bAdminOnly = false;
			sId = string.Empty;
			sShowType = ShowType_Once;
			// Both dates start at MinValue; ReadFromXml overwrites them, passing MaxValue as the
			// fallback for NotifyTo so a notification with no end date stays due.
			dtNotifyFrom = DateTime.MinValue;
			dtNotifyTo = DateTime.MinValue;
			bDisableProjectUpload = false;

			alProjects = new ArrayList();

			users = new ASNotificationUsers();
			languages = new ASNotificationLanguages();
		}
		
		public bool ReadFromXml(ASUser user, XmlDocument doc, XmlNode notification, XmlNamespaceManager nsManager, string connectionString)
		{
			bool bOk = true;
			
			try
			{
				this.NotifyFrom = Convert.ToDateTime(XMLSupport.ReadNode(doc, notification, "n:NotifyFrom", DateTime.MinValue.ToString("s"), nsManager, true));
				this.NotifyTo = Convert.ToDateTime(XMLSupport.ReadNode(doc, notification, "n:NotifyTo", DateTime.MaxValue.ToString("s"), nsManager, true));
				
				// Both bounds are inclusive and compared against local time; outside the window
				// the method returns false without reading the id or any other field.
				if ((this.NotifyFrom <= DateTime.Now) && (this.NotifyTo >= DateTime.Now)) {
					this.Id = XMLSupport.ReadAttribute(doc, notification, "id", string.Empty);
					this.ShowType = XMLSupport.ReadNode(doc, notification, "n:ShowType", ShowType_Once, nsManager, true);
					this.DisableProjectUpload = Convert.ToBoolean(XMLSupport.ReadNode(doc, notification, "n:DisableProjectUpload", "false", nsManager, true));
					
					this.AdminOnly = Convert.ToBoolean(XMLSupport.ReadNode(doc, notification, "n:AdminOnly", "false", nsManager, true));
					
					// Admin-only notifications are refused for non-administrators before the user
					// list is read.
					if (this.AdminOnly && !user.IsAdministrator) {
						bOk = false;
					} else
					{					
						// All defaults to true when the Users element has no "all" attribute, so a
						// bare Users element targets everyone.
						this.Users.ReadFromXml(doc, notification.SelectSingleNode("n:Users", nsManager), nsManager);					
						
						ASNotificationUser notifyUser = this.Users[user.Username];
						// && binds tighter than ||, so this reads (user not listed and not for
						// all) or (user listed with ignore set). For example, All=false with the
						// user absent skips it, All=true with the user listed as ignore skips it,
						// and All=true with the user absent shows it.
						if ((notifyUser == null) && !this.Users.All || (notifyUser != null) && notifyUser.Ignore) {
							// Notification is not for this user
							bOk = false;
						} else
						{
							// A non-empty per-user showType overrides the notification's own; an
							// empty one keeps it.
							if ((notifyUser != null) && (!string.IsNullOrEmpty(notifyUser.ShowType))) {
								this.ShowType = notifyUser.ShowType;
							}
							
							bool bShow = false;
							string sql = string.Empty;
							// The id is escaped before it is concatenated into SQL, and a null id
							// becomes empty.
							string sEscapedId = MySqlHelper.EscapeString(this.Id ?? string.Empty);
							// "once" is suppressed by any stored row for this user and id,
							// "rejectable" only by a row whose Rejected is non-zero. "always" and
							// unknown values leave bShow false, so no query runs and the
							// notification stays due.
							switch (this.ShowType) {
								case ShowType_Once:
									bShow = true;
									sql = @"select count(*) as anz from tblUserNotification where idxUser = " + user.idUser.ToString() +
										@" and NotificationId = '" + sEscapedId + "'";
									break;
								case ShowType_Rejectable:
									bShow = true;
									sql = @"select count(*) as anz from tblUserNotification where idxUser = " + user.idUser.ToString() +
										@" and NotificationId = '" + sEscapedId + @"' and ifnull(Rejected, 0) <> 0";
									break;
								case ShowType_Always:
									break;
								default:
									//do nothing => exit case
									break;
							}
							
							// A count above zero means NotficationSeen already stored a matching
							// row, so the notification is not shown again.
							if (bShow && (SWUtilMySql.getLongByQuery(connectionString, sql, "anz", 0) > 0))
								bOk = false;
							
							if (bOk) {
								XmlNode childNode = null;
								
								childNode = notification.SelectSingleNode("n:Projects", nsManager);
								if (childNode != null) {
									XmlNodeList nodes = childNode.SelectNodes("n:Project", nsManager);
									foreach(XmlNode node in nodes)
									{
										// Each Project contributes its name attribute; a missing
										// name adds an empty string.
										this.Projects.Add(XMLSupport.ReadAttribute(doc, node, "name", string.Empty));
									}
								}
								
								// Language texts are checked only when a Languages element exists;
								// without it bOk stays true.
								childNode = notification.SelectSingleNode("n:Languages", nsManager);
								if (childNode != null) {
									XmlNodeList nodes = childNode.SelectNodes("n:Language", nsManager);
									foreach (XmlNode node in nodes) {
										ASNotificationLanguage lang = new ASNotificationLanguage();
		                				lang.ReadFromXml(doc, node, nsManager);
		                				this.Languages.Add(lang);
									}
									
									bool bLangFound = false;
									// The comparison ignores case and accepts either the user's
									// language code or "en". For example, a German user with
									// French and English texts passes via "en".
									foreach (ASNotificationLanguage lang in this.languages) {
										if ((lang.LanguageCode.ToLower() == LanguageCollection.Languages[user.Language].Code.ToLower()) 
										    || (lang.LanguageCode.ToLower() == "en")) {
											bLangFound = true;
											break;
										}
									}

									if (!bLangFound) {
										log.Warn("The notification " + Id + " has no text specified for the language " + user.Language + "!");
									}
									
									// When Languages is present, the result rests solely on the
									// language match.
									bOk = bLangFound;
								}
							}
						}
					}
				}
				else 
				{
					bOk = false;
				}
			}
			catch (Exception e)
			{
				bOk = false;
				log.Error("ASNotification.ReadFromXml caused an exception:", e);
			}

			return bOk;
		}
	}
}
