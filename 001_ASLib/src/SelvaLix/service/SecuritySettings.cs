/*
 * Loads and saves website-activation settings, a restricted IP address string and a password, in
 * an XML file whose path comes from the app setting "SecuritySettingsFile" and otherwise defaults
 * to pagecontent/SecuritySettings.xml. SecuritySettingsXML holds one WebsiteActivation object.
 * ReadConfiguration fills that object from the file, and WriteConfiguration reloads the file,
 * overwrites two element texts from it and saves. Both methods log failures and return false
 * instead of throwing.
 */
using System;
using System.Web;
using System.Xml;
using CaltaLia.NET;
using log4net;
using System.Reflection;

namespace SelvaLix.service
{
    public class SecuritySettingsXML
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private WebsiteActivation waObj;
        public WebsiteActivation WebsiteActivation
        {
            get { return waObj; }
            set { waObj = value; }
        }

        public SecuritySettingsXML()
        {
            // Starts with an empty WebsiteActivation, so either method can run before the property
            // is set.
            waObj = new WebsiteActivation();
        }

        /// <summary>
        /// Open the security settings file and set the properties accordingly
        /// </summary>
        public Boolean ReadConfiguration()
        {
            Boolean ret = true;

            try
            {
                XmlDocument xdDoc = new XmlDocument();
                xdDoc.Load(SWUtil.getAppConfig("SecuritySettingsFile", System.IO.Path.Combine("pagecontent", "SecuritySettings.xml"), true));

                XmlNode itemNode;
                // If the SecuritySettings or WebsiteActivation element is missing, the chained
                // call throws and the method returns false. A missing child element below is
                // simply skipped, so its property keeps its earlier value.
                XmlNode databaseNode = xdDoc.SelectSingleNode(@"SecuritySettings").SelectSingleNode(@"WebsiteActivation");

                itemNode = databaseNode.SelectSingleNode(@"RestrictedIPAddresses");
                if (itemNode != null)
                {
                    waObj.RestrictedIPAddresses = itemNode.InnerText;
                }

                itemNode = databaseNode.SelectSingleNode(@"Password");
                if (itemNode != null)
                {
                    waObj.Password = itemNode.InnerText;
                }
            }
            catch (Exception x)
            {
                ret = false;
                log.Error(@"Error in SecuritySettings.ReadConfiguration: ", x);
            }
            return ret;
        }

        public Boolean WriteConfiguration()
        {
            Boolean ret = true;

            try
            {
                XmlDocument xdDoc = new XmlDocument();
                String sFilename = SWUtil.getAppConfig("SecuritySettingsFile", System.IO.Path.Combine("pagecontent", "SecuritySettings.xml"), true);
                xdDoc.Load(sFilename);

                // Unlike reading, writing needs both elements to exist already. A missing one
                // makes this assignment throw before Save, so the file stays unchanged and false
                // is returned.
                XmlNode databaseNode = xdDoc.SelectSingleNode(@"SecuritySettings/WebsiteActivation/RestrictedIPAddresses");
                databaseNode.InnerText = waObj.RestrictedIPAddresses;

                databaseNode = xdDoc.SelectSingleNode(@"SecuritySettings/WebsiteActivation/Password");
                databaseNode.InnerText = waObj.Password;

                // Saves the whole loaded document, so other content in the file is written back as
                // it was parsed.
                xdDoc.Save(sFilename);
            }
            catch (Exception x)
            {
                ret = false;
                log.Error(@"Error in SecuritySettings.ReadConfiguration: ", x);
            }

            return ret;
        }
    }

    public class WebsiteActivation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties

        private String sRestrictedIPAddresses;
        /// <summary>
        /// Gets or sets the value of sRestrictedIPAddresses
        /// </summary>
        public String RestrictedIPAddresses
        {
            get { return sRestrictedIPAddresses; }
            set { sRestrictedIPAddresses = value; }
        }

        private String sPassword;
        /// <summary>
        /// Gets or sets the value of sPassword
        /// </summary>
        public String Password
        {
            get { return sPassword; }
            set { sPassword = value; }
        }
        #endregion

        public WebsiteActivation()
        {
            // Empty-string defaults keep both properties non-null when the file lacks either
            // element.
            sRestrictedIPAddresses = "";
            sPassword = "";
        }

    }
}
