/*
 * Holds one token/value pair of a response and converts it to and from XML, storing the token in a
 * "Tk" attribute and the value as inner text. fillElement writes the pair into an element and
 * readFromNode reads it back, checking the token against the owning collection when one is given.
 * Neither method throws: errors are logged and reported as a numeric code, with 0 meaning success.
 */
using System;
using System.Xml;

using log4net;
using System.Reflection;

namespace SelvaLix.service
{
    /// <summary>
    /// This class is containing a AS response parameter (TAN, Errorcode, Errortext ...)
    /// </summary>
    public class ASRR
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set only through the constructor that takes a collection; while it is null, readFromNode
        /// skips the duplicate-token check.
        /// </summary>
        private ASRRs collection = null;

        private string sToken = "";
        private string sValueString = "";

        public string Token
        {
            get { return sToken; }
            set { sToken = value; }
        }

        public string ValueString
        {
            get { return sValueString; }
            set { sValueString = value; }
        }


        public ASRR()
        {
        }


        public ASRR(ASRRs coll)
        {
            this.collection = coll;
        }

        /// <summary>
        /// Returns 0 on success, 3999 when the element is null, or 3998 when writing the attribute
        /// or text throws.
        /// </summary>
        public int fillElement(XmlElement item)
        {
            int iRC = 0;
            try
            {
                if (item != null)
                {
                    item.SetAttribute("Tk", this.Token);
                    item.InnerText = this.ValueString;
                }
                else
                {
                    log.Error(("Empty XML element to fill!"));
                    iRC = 3999;
                }
				
            }
            catch (Exception ex)
            {
                log.Error(("Error filling element for ASReq-Result"), ex);
                if (iRC == 0)
                {
                    iRC = 3998;
                }
            }
            return iRC;
        }

        

        /// <summary>
        /// Returns 0 on success, 3061 for a null node or a missing, empty or duplicate token, and
        /// 3998 for any other exception. Token changes only after all checks pass, and ValueString
        /// only after Token, so a failed read leaves both unchanged.
        /// </summary>
        public int readFromNode(XmlNode item)
        {
            int iRC = 0;
            try
            {
                if (item != null)
                {

                    XmlAttribute a;

                    a = item.Attributes["Tk"];
                    if (a != null)
                    {
                        string sValTest = a.InnerText;
                        if (sValTest == "")
                        {
                            iRC = 3061;
                            throw new Exception("Empty Token attribute");
                        }
                        else
                        {
                            // A non-null lookup counts as a duplicate; for example, reading "A"
                            // twice into the same collection fails the second time with 3061.
                            if (this.collection != null && collection[sValTest] != null)
                            {
                                iRC = 3061;
                                throw new Exception("Token already exists");
                            }
                        }
                        this.Token = sValTest;
                    }
                    else
                    {
                        iRC = 3061;
                        throw new Exception("No Token attribute found");
                    }

                    this.ValueString = item.InnerText;
                }
                else
                {
                    iRC = 3061;
                    throw new Exception("Empty ASRR Node");
                }
            }
            catch (Exception ex)
            {
                log.Error(("Error reading data for ASRR"), ex);
                
                // Validation failures set 3061 before throwing, so they keep that code; only
                // unexpected exceptions become 3998.
                if (iRC == 0)
                {
                    iRC = 3998;
                }
            }
            return iRC;
        }

        public void logMe()
        {
            log.Debug("Token '" + this.Token + "': '" + this.ValueString + "'");
        }
    }
}
