/*
 * Holds customer data sent by a client, checks it and stores it. checkCustomerinfo resolves the
 * project, requires a key, optionally checks the ticket and hands back the project's customer info
 * mapping. saveCustomerInfo either builds a new record or updates the first one in the aggregate
 * passed in, and it merges only the sent non-empty texts. It adds a new record to the aggregate
 * only after the record was saved. The caller runs the two methods, and neither calls the other.
 */
using CaltaLia.NET;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Enumerations;
using SelvaLix.Domain.Services;

namespace SelvaLix.service
{
    /// <summary>
    /// Customer data sent by a protected client (SendCustomerinfo).
    /// </summary>
    public class LPCustomerinfo
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// All text fields default to "". A field the client leaves out therefore keeps the stored
        /// value on save, since valueOr treats an empty value as missing.
        /// </summary>
        public string Ticket { get; set; } = "";
        public string Projectname { get; set; } = "";
        public string EntryKey { get; set; } = "";
        public string CompanyName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Salutation { get; set; } = "";
        public string AcademicTitle { get; set; } = "";
        public string JobTitle { get; set; } = "";
        public string StreetAddress1 { get; set; } = "";
        public string StreetAddress2 { get; set; } = "";
        public string ZIP { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public string Country { get; set; } = "";
        public string Phone1 { get; set; } = "";
        public string Phone2 { get; set; } = "";
        public string EMail { get; set; } = "";
        public string Language { get; set; } = "";
        public string WebAddress { get; set; } = "";
        public bool Newsletter1 { get; set; }
        public bool Newsletter2 { get; set; }
        public bool Newsletter3 { get; set; }
        public bool Newsletter4 { get; set; }
        public string Customer1 { get; set; } = "";
        public string Customer2 { get; set; } = "";

        /// <summary>
        /// Checks project, key and (if asked) the ticket of the customer info; typeControl gets how the project keeps
        /// customer info (ConstValuesCustomerInfo has the numbers of CustomerData.eCustomerDataMapping).
        /// </summary>
        /// <returns>0 or a return code</returns>
        public int checkCustomerinfo(WebProjects projects, ref int typeControl, bool checkTicket)
        {
            // The checks run in a fixed order: unknown project, then missing key, then ticket. The
            // first failure is returned, and typeControl keeps the value the caller passed in.
            WebProject proj = projects.findProject(Projectname ?? "");
            if (proj == null)
            {
                log.Error("Customer info for unknown project " + Projectname);
                return (int)ASReturnCodes.Enoprojectname;
            }
            if (string.IsNullOrEmpty(EntryKey))
            {
                log.Error("Customer info without key for project " + Projectname);
                return (int)ASReturnCodes.Estringerror;
            }
            // When checkTicket is false, the ticket is not looked at at all.
            if (checkTicket && !LPRequest.isTicketOk(Ticket, proj))
            {
                return (int)ASReturnCodes.Ecallnotallowed;
            }
            typeControl = proj.CustomerInfoMapping;
            return (int)ASReturnCodes.Enoerror;
        }

        /// <summary>
        /// Inserts the customer info as a new invoice address (and adds it to agg) if agg is empty,
        /// else overwrites the fields of agg[0] that are sent with a value.
        /// </summary>
        /// <returns>0 or a return code</returns>
        public int saveCustomerInfo(ASCustomerInfoService svc, ASCustomerInfoAggregate agg)
        {
            ASCustomerInfo ci;
            // An empty aggregate means a new record, which gets the project, key and creator.
            // Otherwise agg[0] is updated, and this method ignores any further entries.
            if (agg.Count == 0)
            {
                ci = new ASCustomerInfo();
                ci.AddressType = 1;
                ci.Projectname = Projectname;
                ci.EntryKey = EntryKey;
                ci.CreatedBy = "WebService";
            }
            else
            {
                ci = agg[0];
                ci.ModifiedBy = "WebService";
            }
            ci.CompanyName = valueOr(CompanyName, ci.CompanyName);
            ci.FirstName = valueOr(FirstName, ci.FirstName);
            ci.LastName = valueOr(LastName, ci.LastName);
            ci.Salutation = valueOr(Salutation, ci.Salutation);
            ci.AcademicTitle = valueOr(AcademicTitle, ci.AcademicTitle);
            ci.JobTitle = valueOr(JobTitle, ci.JobTitle);
            ci.StreetAddress1 = valueOr(StreetAddress1, ci.StreetAddress1);
            ci.StreetAddress2 = valueOr(StreetAddress2, ci.StreetAddress2);
            ci.ZIP = valueOr(ZIP, ci.ZIP);
            ci.City = valueOr(City, ci.City);
            ci.State = valueOr(State, ci.State);
            ci.Country = valueOr(Country, ci.Country);
            ci.Phone1 = valueOr(Phone1, ci.Phone1);
            ci.Phone2 = valueOr(Phone2, ci.Phone2);
            ci.eMail = valueOr(EMail, ci.eMail);
            ci.Language = valueOr(Language, ci.Language);
            ci.WebAddress = valueOr(WebAddress, ci.WebAddress);
            ci.Customer1 = valueOr(Customer1, ci.Customer1);
            ci.Customer2 = valueOr(Customer2, ci.Customer2);
            // The newsletter flags are always copied, so a client that sends false clears a flag
            // that was set before.
            ci.Newsletter1 = Newsletter1;
            ci.Newsletter2 = Newsletter2;
            ci.Newsletter3 = Newsletter3;
            ci.Newsletter4 = Newsletter4;

            if (!svc.Save(ci))
            {
                log.Error(string.Format("Customer info for {0}/{1} could not be stored", Projectname, EntryKey));
                return (int)ASReturnCodes.Enodbrecord;
            }
            // The new record is added only after a successful save. A failed save leaves agg
            // empty, so a later call builds a fresh record again.
            if (agg.Count == 0)
            {
                agg.Add(ci);
            }
            return (int)ASReturnCodes.Enoerror;
        }

        /// <summary>
        /// Null or empty means no value: valueOr("", "A") gives "A" and valueOr("B", "A") gives
        /// "B". A single space counts as a value.
        /// </summary>
        private static string valueOr(string value, string old)
        {
            return string.IsNullOrEmpty(value) ? old : value;
        }
    }
}
