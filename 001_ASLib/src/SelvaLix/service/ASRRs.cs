using System;
using System.Collections;
using System.Xml;
using log4net;
using System.Reflection;
using CaltaLia.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// ASRRs is the collection of ASRR instances of an ASReq response: the counterpart of ASRPs.
	/// Return code, message and ack travel as the tokens RC, MSG and ACK; packResult codes it for the control type.
	/// </summary>
	public class ASRRs : ArrayList
	{
		private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private int iControlType;
		private string sRPW = "";

		public int Returncode {
			// RC is read with 0 passed as the fallback when it is absent or not a number.
			get { return SWUtil.strToIntDef(getParam("RC"), 0); }
			set { setParam("RC", Convert.ToString(value)); }
		}

		public string Message {
			get { return getParam("MSG"); }
			set { setParam("MSG", value); }
		}

		public int Ack {
			// ACK falls back to -1 rather than 0, so an unset ACK stays distinct from an ACK of 0.
			get { return SWUtil.strToIntDef(getParam("ACK"), -1); }
			set { setParam("ACK", Convert.ToString(value)); }
		}

		/// <summary>
		/// Method to find a response param by its token
		/// </summary> 
		public ASRR this[string token]
		{
			get
			{
				foreach (ASRR theRR in this)
				{
					if (theRR.Token == token) return theRR;
				}
				return null;
			}
		}

		public ASRRs(int controlType, string rpw)
		{
			iControlType = controlType;
			sRPW = rpw;
		}

		public string getParam(string theToken)
		{
			// An absent token yields an empty string, not null.
			ASRR theRR = this[theToken];
			return theRR != null ? theRR.ValueString : "";
		}

		/// <summary>
		/// Keeps one entry per token: an existing entry is overwritten, a new one is appended. The
		/// order of first setting therefore decides the order of the Rs elements in packResult.
		/// </summary>
		public void setParam(string theToken, string theValue)
		{
			ASRR theRR = this[theToken];
			if (theRR == null) {
				theRR = new ASRR(this);
				theRR.Token = theToken;
				this.Add(theRR);
			}
			theRR.ValueString = theValue;
		}

		/// <summary>
		/// writes the response as XML (like ASRPs.buildXML) and codes it for the control type with the request password
		/// </summary> 
		public string packResult()
		{
			string sResult = "";
			try {
				XmlDocument xDoc = new XmlDocument();
				XmlElement aele = xDoc.CreateElement("ASRRs");
				xDoc.AppendChild(aele);
				XmlElement resEle = xDoc.CreateElement("Res");
				aele.AppendChild(resEle);
				foreach (ASRR theRR in this)
				{
					XmlElement tmpEle = xDoc.CreateElement("Rs");
					theRR.fillElement(tmpEle);
					resEle.AppendChild(tmpEle);
				}

				// Only these three control types produce output. Any other type is logged and
				// returns an empty string, the same result as an exception while building.
				switch (iControlType) {
					case 101:
						sResult = LPUtils.codeStringForMac(xDoc.OuterXml, LPUtils.getMacPw3(sRPW));
						break;
					case 715:
						sResult = LPUtils.codeStringForWin(xDoc.OuterXml, LPUtils.getWinPw4(sRPW));
						break;
					case 49:
						sResult = xDoc.OuterXml;
						break;
					default:
						log.Error("Packing result: controltype " + iControlType + " not supported.");
						break;
				}
			}
			catch (Exception ex)
			{
				log.Error("Error packing ASReq Result", ex);
				sResult = "";
			}
			return sResult;
		}
	}
}
