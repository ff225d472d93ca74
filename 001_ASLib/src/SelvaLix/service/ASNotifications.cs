/*
 * Loads the notifications due for one user from an XML file and records when the user has seen or
 * rejected one. ReadDueNotifications validates the file against a schema, passes each Notification
 * element to ASNotification.ReadFromXml, and keeps only those that return true. NotficationSeen
 * inserts or updates the tblUserNotification row for the user and id, which is what the show-type
 * queries in ASNotification later count, and on success drops that notification from this
 * collection. Errors in either method are logged: ReadDueNotifications returns false, and
 * NotficationSeen returns nothing.
 */
using System;
using System.IO;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Entities;
using SelvaLix.Impl;
using SelvaLix.Domain.Aggregates;

namespace SelvaLix.service
{
	public class ASNotifications : PelteLinObjects
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ASNotifications() : base(new ASNotification().GetType())
		{
		}
		
		public ASNotification this[int index] {
			get { return base[index] as ASNotification; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns the first notification with the exact id or null; the setter replaces the first
		/// match only.
		/// </summary>
		public ASNotification this[string id]
		{
			get
			{
				for (int i = 0; i < this.Count; i++) { 
					if (this[i].Id == id)
						return this[i];
				}
				return null;
			}
			set
			{
				for (int i = 0; i < this.Count; i++) { 
					if (this[i].Id == id) {
						this[i] = value; return;
					}
				}
			}
		}
		
		public bool ReadDueNotifications(ASUser user, string notificationFile, string notificationSchema, string connectionString)
		{
			XmlDocument doc = new XmlDocument();
			bool bOk = true;
			
			try
			{
				log.Debug("read notification file");
				
				// A missing file or a schema failure throws before any node is read, so the
				// collection is left unchanged and the method returns false.
				if (File.Exists(notificationFile))
				{
					//validate against schema
					if (!XMLSupport.ValidateXML(notificationFile, notificationSchema)) {
						throw new Exception("notification file doesn't fit to schema");
					}
					
					doc.Load(notificationFile);
				}
				else
				{
					throw new Exception("The specified notification file doesn't exist!");
				}
				
				XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
	            // The "n" prefix must match the one used in every XPath in ASNotification and its
	            // helper classes.
	            nsManager.AddNamespace("n", "http://www.vendor.example/ActivationServer/4.0/Notification");

	            XmlNodeList nodes;
	            nodes = doc.SelectNodes("/n:Notifications/n:Notification", nsManager);
	            // Entries are appended and the collection is not cleared first, so a second call
	            // adds to the existing entries.
	            foreach (XmlNode node in nodes)
	            {
					ASNotification notification = new ASNotification();
	                // Each notification is judged on its own; a false result just leaves that one
	                // out and does not fail the whole read.
	                if (notification.ReadFromXml(user, doc, node, nsManager, connectionString))
						this.Add(notification);
	            }
			}
			catch (Exception e)
			{
				bOk = false;
				log.Error("ASNotifications.ReadDueNotifications caused an exception:", e);
			}
			
			return bOk;
		}

		public void NotficationSeen(string id, bool rejected, ASUser user, string connectionString) {
			try
			{
				//Have to write entry to db, that user has seen the Notification id
				string sql = @"select * from tblUserNotification where idxUser = " + user.idUser.ToString() +
					@" and NotificationId = '" + MySqlHelper.EscapeString(id ?? string.Empty) + "'";

				// A null aggregate is treated as a read failure, while an empty one means the user
				// has no stored row for this id yet.
				ASUserNotificationAggregate userNotificationAgg = ASUserNotificationService.getByQuery(connectionString, sql);
				if (userNotificationAgg != null) {
					ASUserNotification userNotify;

					// An existing row has ChangeVal incremented and Rejected overwritten, so a
					// later call with rejected=false clears an earlier rejection; a new row starts
					// at ChangeVal 0.
					if (userNotificationAgg.Count > 0) {
						userNotify = userNotificationAgg[0];
						userNotify.ChangeVal = userNotify.ChangeVal + 1;
						userNotify.Rejected = rejected;
					} else {
						userNotify = new ASUserNotification();
						userNotify.idxUser = user.idUser;
						userNotify.NotificationId = id;
						userNotify.Rejected = rejected;
						userNotify.ChangeVal = 0;
					}

					if (ASUserNotificationService.save(connectionString, userNotify)) {
						// The notification is removed only after the save succeeds, so a failed
						// save leaves it in the list.
						this.Remove(id); //no notification needed any more
					} else {
						throw new Exception("Unable to store user notification in db!");
					}
				} else {
					throw new Exception("Unable to read user notification from db!");
				}
			}
			catch (Exception e)
			{
				log.Error("ASNotifications.NotficationSeen caused an exception:", e);
			}
		}
		
		/// <summary>
		/// Removes the first entry with the exact id; an unknown id changes nothing.
		/// </summary>
		private void Remove(string id) {
			for (int i = 0; i < this.Count; i++) { 
				if (this[i].Id == id) {
					this.RemoveAt(i);
					break;
				}
			}
		}
	}
}
