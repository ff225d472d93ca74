/*
 * One token/value request parameter, read from and written to a Ps element whose Tk attribute
 * holds the token and whose inner text holds the value. readFromNode returns 0 on success, 3061
 * for a null node, a missing or empty token, or a token already held by the owning ASRPs, and 3998
 * for any other exception. fillElement writes the pair back and returns 3999 for a null element.
 */
using System;
using System.Xml;
using log4net;
using System.Reflection;

namespace SelvaLix.service
{
	public class ASRP
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Used only for the duplicate-token check; the parameterless constructor leaves it null,
		/// which skips that check.
		/// </summary>
		private ASRPs collection;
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

		public int readFromNode(XmlNode item)
		{
			int iResult = 0;
			
			try {
				if (item != null)
				{
					XmlAttribute tkA = item.Attributes["Tk"];
					if (tkA != null)
					{
						string tkStr = tkA.InnerText;
						if (tkStr == "")
						{
							iResult = 3061;
							throw new Exception("Empty Token attribute");
						}
						else {
							//check existance
							if ((collection != null) && (collection[tkStr] != null)) {
								iResult = 3061;
								throw new Exception("Token already exists");
							}
						}

						Token = tkStr;
					}
					else {
						iResult = 3061;
						throw new Exception("No Token attribute found");
					}
					
					ValueString = item.InnerText;
				}
				else {
					iResult = 3061;
					throw new Exception("Empty ASReq-Param Node");
				}
			}
			catch (Exception ex)
			{
				log.Error("Error reading data for ASReq-Param", ex);
				// iResult is set before each deliberate throw so its code survives the catch; only
				// unexpected exceptions fall back to 3998.
				if (iResult == 0)
					iResult = 3998;
			}
			
			return iResult;
		}
		
		public int fillElement(XmlElement item)
		{
			int iResult = 0;
			
			try {
				if (item != null)
				{
					item.SetAttribute("Tk", Token);
					item.InnerText = ValueString;
				}
				else {
					log.Error("Empty XML element to fill!");
					iResult = 3999;
				}
			}
			catch (Exception ex)
			{
				log.Error("Error filling element for ASReq-Param", ex);
				if (iResult == 0)
					iResult = 3998;
			}
			
			return iResult;
		}
		
		public void logMe(){
			log.Debug("Token '" + Token + "': '" + ValueString + "'"); 
		}
		
		public ASRP()
		{
		}
		
		public ASRP(ASRPs coll)
		{
			collection = coll;
		}
	}
}
