/*
 * Carries an encoded request as a list of ASRP token/value pairs plus a request type and an rpw
 * value. Inbound, unpackParams decodes the string with a key derived from the project password,
 * chosen by ControlType, splits the result into a ticket timestamp and an XML payload, checks the
 * ticket's age against the project's TicketValidMinutes, and parses the payload with buildASRP.
 * Outbound, setParam fills the list, buildXML serialises it, and getAsEncodedString wraps it with
 * a random prefix and a fresh ticket before encoding with the Win helper. Methods report integer
 * status codes with 0 for success and log errors instead of throwing.
 */
using System;
using System.Collections;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// ASReqPars is a collection of ASReqPar instancesform XML coded request params
	/// </summary>
	public class ASRPs : ArrayList
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Members
		private string sRequesttype = "";
		private string sRPW = "";
		private string sProjectname = "";
		private string sTicket = "";
		/// <summary>
		/// Zero means unset and is refused by unpackParams with 3062; only 101 and 715 are decoded,
		/// and any other non-zero value ends in 3998.
		/// </summary>
		private int iControlType;
		private string sUncodedParams = "";
		/// <summary>
		/// Supplies both the password used to derive the decoding key and TicketValidMinutes; when
		/// it is null, unpackParams returns 3063 and ProjectPassword gives an empty string.
		/// </summary>
		private WebProject theWebProject;
		private DateTime dtTicketInUTC;
		/// <summary>
		/// Set only by the Ticket setter, and true only when the last assigned value parsed.
		/// </summary>
		private bool bTicket; //Ticket OK
		
		/// <summary>
		/// Type of Operation (ActivateLicensePackage, ActivateFloatigLicense, ReleaseFloatingLicense, ...)
		/// </summary>
		public string Requesttype {
			get { return sRequesttype; }
			set { sRequesttype = value; }
		}
		
		public string RPW {
			get { return sRPW; }
			set { sRPW = value; }
		}
		
		public string Projectname {
			get { return sProjectname; }
			set { sProjectname = value; }
		}
		

		public string Ticket {
			get { return sTicket; }
			// The setter parses the ISO text, converts it to UTC, subtracts Year hours and adds
			// Year minus 5 minutes. This reverses the shift getTicket applies, as long as both
			// sides use the same year. A failed parse keeps the old timestamp but clears bTicket,
			// so isTicketValid refuses it.
			set
			{	sTicket = value;
				if (!string.IsNullOrEmpty(sTicket)) 
				{
					try 
					{	
						DateTime dt = SWUtil.parseISO(sTicket).ToUniversalTime();
						dt = dt.AddHours(-DateTime.Now.Year);
						dt = dt.AddMinutes(DateTime.Now.Year - 5);
						
						dtTicketInUTC = dt;
						bTicket = true;
					} 
					catch (Exception ex)
					{
						log.Error("Ticket can not be interpreted correctly", ex);
						bTicket = false;
					}
				} else
				{
					log.Error("Ticket is empty");
					bTicket = false;
				}
			}
		}
		
		public DateTime TicketTSinUTC {
			get { return dtTicketInUTC; }
		}

		public int ControlType {
			get { return iControlType; }
			set { iControlType = value; }
		}
		
		public string UncodedParams {
			get { return sUncodedParams; }
			set { sUncodedParams = value; }
		}
		
		public string ProjectPassword
		{
			get
			{
				string sPw = "";
				
				if (theWebProject != null)
				{
					sPw = theWebProject.ProjectPassword;
				} else
				{
					log.Error("No Project found and therefore no Project Password found!");
					sPw = "";
				}	
				
				return sPw;
			}
		}
		#endregion
		
		#region Class methods

		/// <summary>
		/// wrapper around base class' method
		/// </summary> 
		public new ASRP this[int index]{
			get{ return base[index] as ASRP;}
			set{ base[index] = value;}
		}
		
		/// <summary>
		/// Method to find ReqPar by its token
		/// </summary> 
		public ASRP this[string token]
		{
			get
			{
				for(int i = 0; i < this.Count; i++)
				{
					ASRP theRP = this[i];
					if(theRP.Token == token) return theRP;
				}
				return null; 
			}
			set
			{
				for(int i = 0; i < this.Count; i++)
				{
					if(this[i].Token == token) this[i] = value;
				}
			}
		}

		public ASRPs()
		{
		}
		
		/// <summary>
		/// Needed for unpackParams; the parameterless constructor leaves ControlType at 0 and no
		/// project, which suits buildASRP and buildXML only.
		/// </summary>
		public ASRPs(int ctype, WebProject proj)
		{
			ControlType = ctype;
			theWebProject = proj;
		}
		
		/// <summary>
		/// read Uncoded Params from given XML string
		/// </summary> 
		public int buildASRP(string xmlstring)
		{
			int iResult = 0;
			
			try{
				XmlDocument xmlDoc = new XmlDocument();
				try {
					xmlDoc.LoadXml(xmlstring);
				}
				catch (Exception ex1){
					log.Error("No valid Request Parameters.", ex1);
					iResult = 3061;
					// Rethrown so the outer catch logs it while keeping 3061.
					throw;
				}
				
				XmlElement lRoot = xmlDoc.DocumentElement;
				if (lRoot != null)
				{
					if (lRoot.Name != "ASRPs"){
						iResult = 3061;
						throw new Exception("Invalid Request Parameter Structure");
					}
				}
				else {
					iResult = 3061;
					throw new Exception("Strange Request Parameter Structure");
				}
				
				XmlNode nPars = lRoot.SelectSingleNode("Pars");
				if (nPars != null)
				{
					XmlAttribute rTypeA = nPars.Attributes["rtype"];
					if (rTypeA != null)
					{
						this.Requesttype = rTypeA.InnerText;
						if (Requesttype == ""){
							iResult = 3061;
							throw new Exception("Empty requesttype set in ASReq");
						}
						
						XmlAttribute rPwA = nPars.Attributes["rpw"];
						if (rPwA != null)
						{
							this.RPW = rPwA.InnerText;
							if (string.IsNullOrEmpty(RPW)){
								iResult = 3061;
								throw new Exception("Empty rpw set in ASReq");
							}
						}
						else {
							iResult = 3061;
							throw new Exception("No rpw set in ASReq");
						}
						
						// Having no child nodes is only a warning and the result stays 0. Children
						// not named Ps are skipped, and an unreadable Ps is logged and left out
						// without failing the call.
						XmlNode item = nPars.FirstChild;
						if (item != null)
						{
							while(item != null) 
							{
								if (item.Name == "Ps")
								{
									ASRP tmpRP = new ASRP(this);
									if (tmpRP.readFromNode(item) == 0) {
										this.Add(tmpRP);
									} else {
										log.Warn("A Parameter in ASReq can not be read");
									}
								}
								
								item = item.NextSibling;
							}
						}
						else
						{
							log.Warn("No Parameters in ASReq");
						}
					}
					else {
						iResult = 3061;
						throw new Exception("No requesttype set in ASReq");
					}
				}
				else {
					iResult = 3061;
					throw new Exception("Missing Parameters in ASReq");
				}
			}
			catch (Exception exc)
			{
				log.Error("Error reading ASReq Parameters", exc);
				if (iResult == 0)
					iResult = 3998;
			}
			
			return iResult;
		}
		
		public void logMe(){
			log.Debug("ASReq Parameters:"); 
			log.Debug("Requesttype=" + Requesttype); 
			for (int i =0; i < this.Count; i++){
				this[i].logMe();
			}
			log.Debug("-----------------------"); 
		}
		
		/// <summary>
		/// Decoding, the ticket check and taking over the params run strictly in that order; each
		/// step runs only after the previous one succeeds, and the first failing code is returned.
		/// </summary>
		public int unpackParams(string codedParams){
			int iResult = 0;
			
			if (ControlType != 0){
				if (theWebProject != null) {
					int iDecR = decodeParams(ControlType, theWebProject.ProjectPassword, codedParams);
					if (iDecR == 0){
						
						bool bIsTicketValid = isTicketValid();
						if (bIsTicketValid)
						{
							int iTakeoverR = takeOverParams();
							if (iTakeoverR == 0)
							{
								log.Debug("Successfully unpacked Params");
								log.Debug("****** ASReq Params ******");
								this.logMe();
								log.Debug("******************************");
								
							}else {
								log.Error("Taking over params failed with error " + iTakeoverR);
								iResult = iTakeoverR;
							}
						} else {
							log.Error("Invalid ticket!");
							iResult = 3064;
						}

					}
					else {
						log.Error("Decoding params failed with error " + iDecR);
						iResult = iDecR;
					}
				}
				else
				{
					log.Error("Web project dows not exist!");
					iResult = 3063;
				}
			}
			else{
				log.Error("Unknown or unset ControlType " + ControlType);
				iResult = 3062;
			}
			
			return iResult;
		}
		/// <summary>
		/// Both branches follow the same steps: derive a key from the project password, decode,
		/// keep the text after the first marker, then split it at the second marker into Ticket
		/// (before) and UncodedParams (after). An empty key or decoded string gives 3065, and
		/// nothing after the first marker gives 3066. Assigning Ticket runs its parser and so sets
		/// bTicket.
		/// </summary>
		private int decodeParams(int ctrlType, string projectPw, string theCodedParams)
		{
			int iResult = 3999;
			
			try
			{
				switch (ctrlType){
					case 101: {
						string mPw3 = LPUtils.getMacPw3(projectPw);
						if (!String.IsNullOrEmpty(mPw3))
						{
							string decodedParams = LPUtils.decodeStringForMac(theCodedParams, mPw3);
							if (!String.IsNullOrEmpty(decodedParams))
							{
								string params1 = SWUtil.getStrFrom(decodedParams, "##*#+", string.Empty);
								if (!String.IsNullOrEmpty(params1)) {
									this.Ticket = SWUtil.getStrUpTo(params1, "#++#*#", string.Empty);
									this.UncodedParams = SWUtil.getStrFrom(params1, "#++#*#", string.Empty);
									iResult = 0;
								} else
								{
									log.Error("Param seem to be invalid. Expecting MAC-type...");
									iResult = 3066;
								}
							}
							else
							{
								log.Error("Decoding params failed Please check ProjectPassword in config!");
								iResult = 3065;
							}
						}
						else
						{
							log.Error("Can not get my Security info");
							iResult = 3065;
						}
						break;
					}
					// These markers are the ones getAsEncodedString writes, so its output can be
					// read back through ControlType 715, with the random prefix discarded by the
					// first split.
					case 715: {
						string wPw4 = LPUtils.getWinPw4(projectPw);
						if (!String.IsNullOrEmpty(wPw4))
						{
							string decodedParams = LPUtils.decodeStringForWin(theCodedParams, wPw4);
							if (!String.IsNullOrEmpty(decodedParams))
							{
								string params1 = SWUtil.getStrFrom(decodedParams, "##+*##*", string.Empty);
								if (!String.IsNullOrEmpty(params1)) {
									this.Ticket = SWUtil.getStrUpTo(params1, "###**++##", string.Empty);
									this.UncodedParams = SWUtil.getStrFrom(params1, "###**++##", string.Empty);
									iResult = 0;
								} else
								{
									log.Error("Param seem to be invalid. Expecting WIN-type...");
									iResult = 3066;
								}
							}
							else
							{
								log.Error("Decoding params failed Please check ProjectPassword in config!");
								iResult = 3065;
							}
						}
						else
						{
							log.Error("Can not get my Security info");
							iResult = 3065;
						}
						break;
					}
					default:
						throw new Exception("Unknown control type " + ctrlType);
				}
			}
			catch (Exception ex)
			{
				log.Error("Error decoding params for controltype " + ctrlType + ".", ex);
				iResult = 3998;
			}
			
			return iResult;
		}
		
		/// <summary>
		/// Both directions of drift are allowed: with TicketValidMinutes at 10, a ticket 7 minutes
		/// off either way passes, while one 12 minutes off is refused.
		/// </summary>
		private bool isTicketValid()
		{
			bool bResult = false;
			
			try
			{
				if (!String.IsNullOrEmpty(this.Ticket))
				{
					if (this.bTicket) 
					{
						var i = SWUtil.diffInMinutes(TicketTSinUTC, DateTime.Now.ToUniversalTime());
						if (theWebProject != null) {
							if(Math.Abs(i) <= theWebProject.TicketValidMinutes) {
								bResult = true;
							} else
							{
								log.Error("Ticket mismatch(" + i + ") at " + DateTime.Now.ToLongTimeString());
								bResult = false;
							}
						}
						else
						{
							log.Error("No Web project to check Ticket Validity");
							bResult = false;
						}
					} else
					{
						log.Error("Unparsable Ticket to check!");
						bResult = false;
					}
				}
				else
				{
					log.Error("No Ticket to check!");
					bResult = false;
				}
			}
			catch (Exception ex)
			{
				log.Error("Checking Ticket Validity failed", ex);
				bResult = false;
			}
			
			return bResult;
		}
		
		/// <summary>
		/// An empty payload gives 3067; otherwise buildASRP's own code is returned.
		/// </summary>
		private int takeOverParams()
		{
			int iResult = 3998;
			
			try
			{
				if (!String.IsNullOrEmpty(this.UncodedParams)) {
					iResult = this.buildASRP(this.UncodedParams);
				} else
				{
					log.Error("No params to take over");
					iResult = 3067;
				}
			}
			catch (Exception ex)
			{
				log.Error("Taking over params failed", ex);
				iResult = 3067;
			}
			
			return iResult;
		}
		
		/// <summary>
		/// writes out XML string from Requesttype and NameValuePairs
		/// </summary> 
		public string buildXML()
		{
			string sResult = "";
			
			try {
				XmlDocument xDoc = new XmlDocument();
				XmlDeclaration xDecl = xDoc.CreateXmlDeclaration("1.0", null, null);
				xDecl.Encoding = "UTF-8";
				xDecl.Standalone= "yes";
				xDoc.AppendChild(xDecl);
				
				XmlElement aele = xDoc.CreateElement("ASRPs");
				xDoc.AppendChild(aele);
				
				XmlElement rtypeEle = xDoc.CreateElement("Pars");
				rtypeEle.SetAttribute("rtype", this.Requesttype);
				rtypeEle.SetAttribute("rpw", this.RPW);
				aele.AppendChild(rtypeEle);
				
				for (int i=0; i < this.Count; i++)
				{
					XmlElement tmpEle = xDoc.CreateElement("Ps");
					this[i].fillElement(tmpEle);
					rtypeEle.AppendChild(tmpEle);
				}
				
				sResult = xDoc.OuterXml;
			}
			catch (Exception ex)
			{
				log.Error("Error building ASReq Result", ex);
				sResult = "";
			}
			
			return sResult;
		}

		/// <summary>
		/// An empty string comes back both for a missing token and for an empty value; only the
		/// warning in the log tells the two apart.
		/// </summary>
		public string getParam(string theToken)
		{
			ASRP theRP = this[theToken];
			if (theRP != null){
				return theRP.ValueString;
			}
			else {
				log.Warn("Req param " + theToken + " not found.");
				return "";
			}
		}
		
		/// <summary>
		/// Updates the first match in place, or appends a new parameter owned by this collection
		/// when the token is absent.
		/// </summary>
		public void setParam(string theToken, string theValue)
		{
			ASRP theRP = this[theToken];
			if (theRP == null){
				theRP = new ASRP(this);
				theRP.Token = theToken;
				this.Add(theRP);
			}
			theRP.ValueString = theValue;
		}

		/// <summary>
		/// returns string of ISO8601 ticket time
		/// </summary> 
		private string getTicket(){
			// Starts from local now, adds Year hours and 5 minus Year minutes, then converts to
			// UTC with an offset in the format. The Ticket setter undoes the shift, leaving the
			// creation time plus 5 minutes.
			DateTime ticketTS = DateTime.Now;
			ticketTS = ticketTS.AddHours(DateTime.Now.Year);
			ticketTS = ticketTS.AddMinutes(5 - DateTime.Now.Year);
			return string.Format("{0:yyyy-MM-ddTHH:mm:sszzz}", ticketTS.ToUniversalTime());
		}
		
		/// <summary>
		/// Encrypts itself with WinPw4, the default enc method for ASReq 
		/// </summary> 
		public string getAsEncodedString(string myPw4)
		{
			string sResult = "";
			
			// The layout is random text, marker, ticket, marker and XML, which is what the 715
			// branch of decodeParams takes apart.
			string theParams = string.Format("{0}{1}{2}{3}{4}", LPUtils.getRandomString(8, 14), "##+*##*", this.getTicket(), "###**++##", this.buildXML());
			try
			{
				// If encoding fails, the error is logged and an empty string is returned.
				sResult = LPUtils.codeStringForWin(theParams, myPw4);
			}
			catch (Exception ex)
			{
				log.Error("Encrypting parameters failed", ex);
			}
			
			return sResult;
		}
		#endregion
	}
}
