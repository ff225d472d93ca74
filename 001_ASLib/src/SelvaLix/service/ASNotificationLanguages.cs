/*
 * Typed collection of ASNotificationLanguage entries with lookup by position or by exact language
 * code. The string indexer returns the first match or null; its setter replaces only the first
 * match and does nothing when the code is absent.
 */
using log4net;
using CaltaLia.NET;
using SelvaLix.Impl;

namespace SelvaLix.service
{
	public class ASNotificationLanguages : PelteLinObjects
	{
		public ASNotificationLanguages() : base(new ASNotificationLanguage().GetType())
		{
		}
		
		public ASNotificationLanguage this[int index] {
			get { return base[index] as ASNotificationLanguage; }
			set { base[index] = value; }
		}
		
		public ASNotificationLanguage this[string languageCode]
		{
			get
			{
				for (int i = 0; i < this.Count; i++) { 
					if (this[i].LanguageCode == languageCode)
						return this[i];
				}
				return null;
			}
			set
			{
				for (int i = 0; i < this.Count; i++) { 
					if (this[i].LanguageCode == languageCode) {
						this[i] = value; return;
					}
				}
			}
		}
	}
}
