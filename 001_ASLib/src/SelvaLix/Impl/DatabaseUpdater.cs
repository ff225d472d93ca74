/*
 * Creates or upgrades this application's MySQL schema to the newest level the code knows, then
 * runs two follow-up tasks. CheckDatabase reads the highest VersionNo in tblVersion, using 0 when
 * that table is missing or empty. It then walks a chain of numbered steps, each guarded by
 * currentVersion < N. Each step runs its SQL through one shared MySqlCommand, raises
 * currentVersion to N and passes N to SetVersion. All steps share one transaction, committed after
 * the last step or rolled back on any exception, in which case the method returns false. Only
 * after a successful run does it rebuild activation slots through SlotUpdater and copy a logo file
 * from disk into tblCompanyInformation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using SelvaLix.service;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Aggregates;
using System.Linq;

namespace SelvaLix.Impl
{
	public static partial class DatabaseUpdater
	{
		/// <summary>
		/// Checks the database for correct Version and does updates if neccessary
		/// </summary>
		/// <returns><c>true</c>, if database was checked, <c>false</c> otherwise.</returns>
		/// <param name="connectionstring">Connectionstring.</param>
		public static bool CheckDatabase(string connectionstring)
		{
			// Result flag for the whole call. Either catch block clears it. It gates the slot
			// rebuild and the logo copy further down and is the value returned, so false means the
			// upgrade transaction was rolled back or never started.
			bool _retFunc = true;
			log.Debug("DatabaseUpdater.CheckDatabase called...");
			// The outer try catches failures outside the upgrade steps. Examples are an
			// unreachable server or a bad connection string in Open, a failure in
			// BeginTransaction, or an exception thrown by Rollback inside the inner catch. All of
			// these also end with false instead of propagating to the caller.
			try
			{
				// The using block closes and disposes the connection once the upgrade has
				// committed or rolled back. The slot rebuild and logo steps after the block are
				// given the connection string, not this connection object.
				using (MySqlConnection connection = new MySqlConnection(connectionstring))
				{

					connection.Open();
					// 0 is the level assumed for a database without version data. It sends control
					// through every step, starting with the full schema creation.
					int currentVersion = 0;
					log.Debug("Looking for tblVersion...");
					// Asks information_schema whether a table named tblVersion exists in the
					// connection's current schema (database()). The name is a constant formatted
					// into the text, so the query returns either that one name or no row at all.
					string sql = string.Format(@"
SELECT table_name 
FROM information_schema.tables
WHERE table_schema = database() 
    AND table_name = '{0}'", "tblVersion");

					// A single transaction spans every step of the chain. Commit is called only
					// after the last step has run, and any exception before that reaches Rollback
					// in the inner catch below.
					MySqlTransaction myTrans = connection.BeginTransaction();

				// Inner try: an exception from any step or from SetVersion jumps to the matching
				// catch, which rolls back, logs and makes the method return false. Later steps are
				// not attempted in that call.
				try {
						// One command object serves the whole upgrade. Each step replaces
						// CommandText and executes it, and the same instance is handed to
						// existsField, existsTable, existsConstraint and SetVersion, so all of
						// them use this connection and transaction.
						using (MySqlCommand command = new MySqlCommand(sql, connection, myTrans))
						{
							// A CommandTimeout of 0 means no time limit. Long-running steps, such
							// as the table-wide updates and the view rebuilds, are therefore not
							// cut off by the provider's default command timeout.
							command.CommandTimeout = 0;
							// ExecuteScalar returns the first column of the first row. When the
							// information_schema query finds no table it returns null, which is
							// the fresh-database case.
							Object objresult = command.ExecuteScalar();
							string result = "";
							// Null is mapped to an empty string so the ToLower comparison below
							// never meets a null reference; an empty string simply fails the
							// comparison.
							if(objresult == null){
								result = "";
							}else{
								result = objresult.ToString();
							}
							// Compared in lower case because the name reported by
							// information_schema can differ in case from "tblVersion", depending
							// on the server's table-name case handling.
							if (result.ToLower()=="tblversion")
							{
								// The highest VersionNo recorded so far is the current level.
								// Steps are compared numerically against it, so the order in which
								// version rows were inserted does not matter.
								sql = "select max(versionno) from tblVersion";
								command.CommandText = sql;
								// On an existing but empty tblVersion, max() returns one row
								// holding NULL, which arrives as DBNull. Its ToString is an empty
								// string, so currentVersion stays 0 and the chain starts again at
								// the schema creation step.
								objresult = command.ExecuteScalar();
								if(objresult == null){
									result = "";
								}else{
									result = objresult.ToString();
								}
								// Only a non-empty result is converted. For example, a stored
								// maximum of 60034 becomes the int 60034, every step is skipped,
								// and the up-to-date message is logged.
								if(result != "")
									currentVersion = Convert.ToInt32(result);
							}
							else
								currentVersion = 0;
							// Logged before any step runs, so the log shows the level the database
							// had when this call started, not the level it ends at.
							log.Debug(string.Format("Current Database Version is {0}",currentVersion));
							// now check the single version here
							if (currentVersion < 10000)
							{
								// empty
								string create = @"
CREATE TABLE tblAccessList(
	idAccessList int NOT NULL AUTO_INCREMENT,
	Name nvarchar(40) NULL,
	isBlacklist boolean NULL DEFAULT 0,
	Internal boolean NULL DEFAULT 0,
	Type int NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblAccessList PRIMARY KEY (idAccessList)
);

CREATE TABLE tblAccessListItem(
	idAccessListItem int NOT NULL AUTO_INCREMENT,
	idxAccessList int NOT NULL,
	Value nvarchar(50) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblAccessListItem PRIMARY KEY (idAccessListItem)
);

CREATE TABLE tblAnswer(
	idAnswer int NOT NULL AUTO_INCREMENT,
	idxWASRequest int NULL,
	SentKey nvarchar(255) NULL,
	Keytype int NULL,
	IsAcknowledged boolean NULL DEFAULT 0,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	SetInstcodeType int NULL,
PRIMARY KEY (idAnswer)
);

CREATE TABLE tblBlacklist(
	idBlacklist int NOT NULL AUTO_INCREMENT,
	Projectname nvarchar(255) NULL,
	`Condition` nvarchar(255) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
PRIMARY KEY (idBlacklist)
);


CREATE TABLE tblCompanyInformation(
	idCompanyInformation int NOT NULL AUTO_INCREMENT,
	CompanyName nvarchar(250) NULL,
	Logo nvarchar(250) NULL,
	HostingPackage int NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	GTCAccepted boolean NULL DEFAULT 0,
	GTCAcceptedBy nvarchar(40) NULL,
	HostingID varchar(20) NULL,
	HostingValidFrom datetime NULL,
	HostingValidTo datetime NULL,
	Timezone nvarchar(250) NULL,
    CONSTRAINT PK_tblCompanyInformation PRIMARY KEY (idCompanyInformation)
);

CREATE TABLE tblCustomerInfo(
	idCustomerInfo int NOT NULL AUTO_INCREMENT,
	CompanyName nvarchar(250) NULL,
	FirstName nvarchar(250) NULL,
	LastName nvarchar(250) NULL,
	Salutation nvarchar(250) NULL,
	AcademicTitle nvarchar(250) NULL,
	JobTitle nvarchar(250) NULL,
	StreetAddress1 nvarchar(250) NULL,
	StreetAddress2 nvarchar(250) NULL,
	ZIP nvarchar(250) NULL,
	City nvarchar(250) NULL,
	State nvarchar(250) NULL,
	Country nvarchar(250) NULL,
	Phone1 nvarchar(250) NULL,
	Phone2 nvarchar(250) NULL,
	eMail nvarchar(250) NULL,
	Language nvarchar(250) NULL,
	WebAddress nvarchar(250) NULL,
	Newsletter1 boolean NULL DEFAULT 0,
	Newsletter2 boolean NULL DEFAULT 0,
	Newsletter3 boolean NULL DEFAULT 0,
	Newsletter4 boolean NULL DEFAULT 0,
	Customer1 nvarchar(250) NULL,
	Customer2 nvarchar(250) NULL,
	EntryKey nvarchar(255) NULL,
	Projectname nvarchar(50) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	CustomerNumber nvarchar(250) NULL,
	AddressType int NULL,
PRIMARY KEY  (idCustomerInfo)
);

CREATE TABLE tblCustomerInfoReferenceId(
	idCustomerInfoReferenceId int NOT NULL AUTO_INCREMENT,
	idxCustomerInfo int NOT NULL,
	ReferenceId nvarchar(255) NOT NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblCustomerInfoReferenceId PRIMARY KEY  (idCustomerInfoReferenceId)
); 

CREATE TABLE tblCustomerInfoWASActivation(
	idCustomerInfoWASActivation int NOT NULL AUTO_INCREMENT,
	idxCustomerInfo int NOT NULL,
	idxWASActivation int NOT NULL,
    CONSTRAINT PK_tblCustomerInfoWASActivation PRIMARY KEY  (idCustomerInfoWASActivation)
); 

CREATE TABLE tblFieldMapping(
	idFieldMapping int NOT NULL AUTO_INCREMENT,
	idxShop int NOT NULL,
	Field varchar(255) NOT NULL,
	Control varchar(255) NULL,
	XPath varchar(4000) NULL,
    CONSTRAINT PK_tblFieldMapping PRIMARY KEY  (idFieldMapping)
);

CREATE TABLE tblHistory(
	idHistory int NOT NULL AUTO_INCREMENT,
	idxWASRequest int NULL,
	idxWASActivation int NULL,
	Try int NULL,
	Result int NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	NextCheckLicence datetime NULL,
	Active int NULL,
PRIMARY KEY  (idHistory)
);
CREATE TABLE tblInstcode(
	idInstcode int NOT NULL AUTO_INCREMENT,
	idxWASRequest int NULL,
	Code int NULL,
	Instcode nvarchar(50) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
PRIMARY KEY (idInstcode)
);

CREATE TABLE tblLicVal(
	idLicVal int NOT NULL AUTO_INCREMENT,
	idxLicValueSet int NULL,
	Grouptype int NOT NULL,
	ModuleID nvarchar(50) NULL,
	Parttype int NOT NULL,
	PartID int NULL,
	Partname nvarchar(250) NULL,
	LVToken int NULL,
	LVName nvarchar(255) NULL,
	LVValue nvarchar(4000) NULL,
	Modifier int NULL,
	LVChangeValue nvarchar(4000) NULL,
	isVisible boolean NULL DEFAULT 0,
	isSystem boolean NULL DEFAULT 0,
	Tag int NULL,
	LastApplied datetime NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLicVal PRIMARY KEY  (idLicVal)
);

CREATE TABLE tblLicValue(
	idLicValue int NOT NULL AUTO_INCREMENT,
	idxLicValuePart int NULL,
	LVToken int NULL,
	LVName nvarchar(255) NULL,
	LVValue nvarchar(4000) NULL,
	Modifier int NULL,
	LVChangeValue nvarchar(4000) NULL,
	isVisible boolean NULL DEFAULT 0,
	isSystem boolean NULL DEFAULT 0,
	Tag int NULL,
	LastApplied datetime NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLicValue PRIMARY KEY (idLicValue)
);

CREATE TABLE tblLicValueGroup(
	idLicValueGroup int NOT NULL AUTO_INCREMENT,
	idxLicValueSet int NULL,
	Grouptype int NULL,
	ModuleID nvarchar(50) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLicValueGroup PRIMARY KEY  (idLicValueGroup)
);

CREATE TABLE tblLicValuePart(
	idLicValuePart int NOT NULL AUTO_INCREMENT,
	idxLicValueGroup int NULL,
	Parttype int NULL,
	PartID int NULL,
	Partname nvarchar(255) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLicValuePart PRIMARY KEY (idLicValuePart)
);

CREATE TABLE tblLicValueSet(
	idLicValueSet int NOT NULL AUTO_INCREMENT,
	LVSName nvarchar(255) NULL,
	LVSSource nvarchar(255) NULL,
	Sourcetype int NULL,
	Code nvarchar(250) NULL,
    LVState int NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	LastUploaded datetime NULL,
	LastDownloaded datetime NULL,
    CONSTRAINT PK_tblLicValueSet PRIMARY KEY (idLicValueSet)
); 

CREATE TABLE tblLVSActivation(
	idLVSActivation int NOT NULL AUTO_INCREMENT,
	idxLicValueSet int NULL,
	idxWASActivation int NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLVSActivation PRIMARY KEY  (idLVSActivation)
);

CREATE TABLE tblLVSActivationSlot(
	idLVSActivationSlot int NOT NULL AUTO_INCREMENT,
	idxHistory int NULL,
	idxLicValueSet int NULL,
	Uploaded datetime NULL,
	Applied datetime NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLVSActivationSlot PRIMARY KEY (idLVSActivationSlot)
); 

CREATE TABLE tblLVSCtrl(
	idLVSCtrl int NOT NULL AUTO_INCREMENT,
	Projectname nvarchar(50) NULL,
	Grouptype int NULL,
	Parttype int NULL,
	Token int NULL,
	isVisible boolean NULL DEFAULT 0,
	isInternal boolean NULL DEFAULT 0,
	isReadOnly boolean NULL DEFAULT 0,
	Sortorder int NULL,
	Datatype int NULL,
	Caption nvarchar(255) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblLVSCtrl PRIMARY KEY (idLVSCtrl)
); 

CREATE TABLE tblMData(
	idMData int NOT NULL AUTO_INCREMENT,
	idxMDataHead int NOT NULL,
	idxMDataSection int NOT NULL,
	sValue nvarchar(2000) NULL,
	iValue int NULL,
	dValue double NULL,
	dtValue datetime NULL,
	Occurred datetime NULL,
	Created datetime NULL,
    CONSTRAINT PK_tblMData PRIMARY KEY (idMData)
);

CREATE TABLE tblMDataHead(
	idMDataHead int NOT NULL AUTO_INCREMENT,
	idxWASActivation int NULL,
	MDKey nvarchar(255) NULL,
	Anonymized boolean NULL DEFAULT 0,
	Occurred datetime NULL,
	Created datetime NULL,
    CONSTRAINT PK_tblMDataHead PRIMARY KEY  (idMDataHead)
);

CREATE TABLE tblMDataSection(
	idMDataSection int NOT NULL AUTO_INCREMENT,
	Projectname nvarchar(50) NULL,
	ModuleID nvarchar(50) NULL,
	MDType int NULL,
	MDSection nvarchar(255) NULL,
	MDEntry nvarchar(255) NULL,
	DType int NULL,
	Created datetime NULL,
    CONSTRAINT PK_tblMDataSection PRIMARY KEY (idMDataSection)
);

CREATE TABLE tblNotice(
	idNotice int NOT NULL AUTO_INCREMENT,
	idxWASActivation int NOT NULL,
	Text MEDIUMTEXT NULL,
	Created datetime NOT NULL,
	CreatedBy nvarchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy nvarchar(40) NULL,
    CONSTRAINT PK_tblNotice PRIMARY KEY (idNotice)
); 

CREATE TABLE tblProject(
	idProject int NOT NULL AUTO_INCREMENT,
	ProjectId nvarchar(255) NULL,
	Projectname nvarchar(50) NULL,
    CONSTRAINT PK_tblProject PRIMARY KEY (idProject)
);

CREATE TABLE tblProjectUser(
	idProjectUser int NOT NULL AUTO_INCREMENT,
	idxUser int NOT NULL,
	idxProject int NOT NULL,
    CONSTRAINT PK_tblProjectUser PRIMARY KEY (idProjectUser)
);

CREATE TABLE tblSecuritySettings(
	idSecuritySettings int NOT NULL AUTO_INCREMENT,
	IntervalValue int NULL,
	IntervalType int NULL,
	MaxRequests int NULL,
	SettingsType int NULL,
	HttpsOnly boolean NULL DEFAULT 0,
	Password nvarchar(250) NULL,
	RestrictedIPAddresses nvarchar(3000) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
PRIMARY KEY  (idSecuritySettings)
);

CREATE TABLE tblSettings(
	Username varchar(50) NOT NULL,
	GridRowCount numeric(18, 0) NULL,
	GridFontSize varchar(40) NULL,
	DateFormat varchar(40) NULL,
	DisplayFieldsActivation varchar(255) NULL,
	DisplayFieldsEntry varchar(255) NULL,
	DisplayFieldsHistory varchar(255) NULL,
	DisplayFieldsAnswer varchar(255) NULL,
PRIMARY KEY  (Username)
); 

CREATE TABLE tblShop(
	idShop int NOT NULL AUTO_INCREMENT,
	Name nvarchar(50) NOT NULL,
	Description nvarchar(255) NOT NULL,
	Active boolean NOT NULL DEFAULT 0,
    CONSTRAINT PK_tblShop PRIMARY KEY (idShop)
);

CREATE TABLE tblShopArticle(
	idShopArticle int NOT NULL AUTO_INCREMENT,
	idxShop int NOT NULL,
	idxProject int NOT NULL,
	ModuleId varchar(250) NOT NULL,
	ShopId varchar(255) NOT NULL,
	Days int NULL,
	ExpiryDate varchar(255) NULL,
	NetworkLicense boolean NULL DEFAULT 0,
	SingleUserLicense int NULL,
	NetworkLicenseDefaultValue int NULL,
    CONSTRAINT PK_tblShopArticle PRIMARY KEY  (idShopArticle)
);

CREATE TABLE tblToAcknowledge(
	idToAcknowledge int NOT NULL AUTO_INCREMENT,
	idxWASRequest int NULL,
	idxWASActivation int NULL,
	Ticket nvarchar(255) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	idxHistory int NULL,
	AckType int NULL,
PRIMARY KEY  (idToAcknowledge)
);

CREATE TABLE tblUser(
	idUser int NOT NULL AUTO_INCREMENT,
	Username nvarchar(50) NULL,
	Password nvarchar(50) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	FirstName nvarchar(50) NULL,
	LastName nvarchar(50) NULL,
	Alias nvarchar(50) NULL,
	eMail nvarchar(50) NULL,
	IsAdministrator boolean NULL DEFAULT 0,
	ViewAndModify boolean NULL DEFAULT 0,
	Tools boolean NULL DEFAULT 0,
	IsActive boolean NULL DEFAULT 0,
	Language nvarchar(50) NULL,
	LastLogin datetime NULL,
	ChangePassword boolean NULL DEFAULT 0,
	CreateKeys boolean NULL DEFAULT 0,
	Reports boolean NULL DEFAULT 0,
	GridRowCount numeric(18, 0) NULL,
	GridFontSize nvarchar(40) NULL,
	DateFormat nvarchar(40) NULL,
	DisplayFieldsWASRequest nvarchar(255) NULL,
	DisplayFieldsWASActivation nvarchar(255) NULL,
	ReportGenTimeOut int NULL,
	DefaultProject nvarchar(255) NULL,
	AllProjects boolean NULL DEFAULT 0,
	ShowModulename boolean NULL DEFAULT 0,
	SessionTimeout int NULL,
	Timezone nvarchar(250) NULL,
	TransactionPeriodInMonths int NULL,
	Start_WhereToSearch nvarchar(255) NULL,
	Start_SearchProject nvarchar(255) NULL,
	Start_TransDistDur nvarchar(255) NULL,
	Start_TransHistDur nvarchar(255) NULL,
	Analytics_Project nvarchar(255) NULL,
	Analytics_Module nvarchar(255) NULL,
	Analytics_Duration nvarchar(255) NULL,
	Analytics_Entry nvarchar(255) NULL,
	Analytics_Version nvarchar(255) NULL,
    CONSTRAINT PK__tblUser PRIMARY KEY (idUser)
);

CREATE TABLE tblUserAccessList(
	idUserAccessList int NOT NULL AUTO_INCREMENT,
	idxUser int NULL,
	idxAccessList int NULL,
    CONSTRAINT PK_tblUserAccessList PRIMARY KEY (idUserAccessList)
); 

CREATE TABLE tblUserNotification(
	idUserNotification int NOT NULL AUTO_INCREMENT,
	idxUser int NOT NULL,
	NotificationId nvarchar(255) NULL,
	Rejected boolean NULL DEFAULT 0,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
    CONSTRAINT PK_tblUserNotification PRIMARY KEY (idUserNotification)
    );

CREATE TABLE tblVersion(
	idVersion int NOT NULL AUTO_INCREMENT,
	VersionNo int NULL,
	Ver varchar(50) NULL,
	VersionDesc nvarchar(255) NULL,
	inserted datetime NULL DEFAULT CURRENT_TIMESTAMP,
CONSTRAINT PK_tblVersion PRIMARY KEY  (idVersion)
);

CREATE TABLE tblWASActivation(
	idWASActivation int NOT NULL AUTO_INCREMENT,
	Projectname nvarchar(50) NULL,
	ModuleID nvarchar(50) NULL,
	Keytype int NULL,
	Entrykey nvarchar(255) NULL,
	IsLocked boolean NULL DEFAULT 0,
	Tries int NULL,
	MaxTries int NULL,
	ExternalGroup nvarchar(50) NULL,
	ExternalID nvarchar(50) NULL,
	Notice nvarchar(4000) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	CheckLicenceDays int NULL,
	Reseller nvarchar(255) NULL,
	IsAbused int NULL default 0,
	ExpiresAt datetime NULL,
	ExpiresAfterDays int NULL,
	LicenceInfo nvarchar(1000) NULL,
	MaxVersion nvarchar(50) NULL,
    CONSTRAINT PK_tblWASActivation PRIMARY KEY  (idWASActivation)
);

CREATE TABLE tblWASRequest(
	idWASRequest int NOT NULL AUTO_INCREMENT,
	Projectname nvarchar(255) NULL,
	LicenceID nvarchar(255) NULL,
	eMail nvarchar(255) NULL,
	TheKey nvarchar(255) NULL,
	FileVersion int NULL,
	FileDate datetime NULL,
	LPVersion nvarchar(50) NULL,
	Customername nvarchar(255) NULL,
	OEMname nvarchar(255) NULL,
	RunNo int NULL,
	ModuleID nvarchar(50) NULL,
	IPAddress nvarchar(50) NULL,
	RequestTime datetime NULL,
	Ticket nvarchar(255) NULL,
	Created datetime NULL,
	CreatedBy varchar(40) NULL,
	Modified datetime NULL,
	ModifiedBy varchar(40) NULL,
	Requesttype int NULL,
	Result int NULL,
	Hostname nvarchar(255) NULL,
	Domain nvarchar(255) NULL,
	Username nvarchar(255) NULL,
	OS nvarchar(255) NULL,
	LVSName nvarchar(255) NULL,
	Code nvarchar(255) NULL,
	Downloadmode int NULL,
	Reseller nvarchar(255) NULL,
	AppVersion nvarchar(255) NULL,
	Additional nvarchar(4000) NULL,
	CallerType nvarchar(50) NULL,
	IsReactivation boolean NULL DEFAULT 0,
	SystemID nvarchar(100) NULL,
	UsedInstcodeType int NULL,
	Downloaded boolean NULL DEFAULT 0,
	Uploaded boolean NULL DEFAULT 0,
	Deactivated datetime NULL,
	DeactivatedBy nvarchar(40) NULL,
PRIMARY KEY (idWASRequest)
);




CREATE VIEW vCustomer
AS
    SELECT *
    FROM   tblCustomerInfo
    WHERE  Ifnull(AddressType, 1) = 1;  
  
CREATE VIEW vReseller
AS
    SELECT *
    FROM   tblCustomerInfo
    WHERE  Ifnull(AddressType, 1) = 2;  
  

 
  
  
  
CREATE VIEW vActivation
AS
    SELECT A.idWASActivation,
            A.Projectname,
            A.ModuleID,
            A.Keytype,
            A.Entrykey,
            A.IsLocked,
            A.Tries,
            A.MaxTries,
            A.CheckLicenceDays,
            A.ExternalGroup,
            A.ExternalID,
            A.Created,
            A.CreatedBy,
            A.Notice,
            A.IsAbused,
            A.ExpiresAt,
            A.ExpiresAfterDays,
            A.LicenceInfo,
            A.MaxVersion,
            A.Modified,
            A.ModifiedBy,
            Max(R.idWASRequest)                       AS idWASRequest,
            DATE_FORMAT(max(R.RequestTime), '%Y-%m-%d %H:%i:%s')       AS RequestTime,
            Max(R.Result)                             AS Result,
            Max(R.Ticket)                             AS Ticket,
            Max(R.Created)                            AS RequestCreated,
            Max(R.CreatedBy)                          AS RequestCreatedBy,
            Max(R.Modified)                           AS RequestModified,
            Max(R.ModifiedBy)                         AS RequestModifiedBy,
            Max(R.Domain)                             AS Domain,
            Max(R.Username)                           AS Username,
            Max(R.OS)                                 AS OS,
            Max(R.LVSName)                            AS LVSNameRequest,
            Max(R.Code)                               AS Code,
            Max(R.Downloadmode)                       AS Downloadmode,
            Max(R.Additional)                         AS Additional,
            Max(R.SystemID)                           AS SystemID,
            Max(R.UsedInstcodeType)                   AS UsedInstcodeType,
            Max(R.Reseller)                           AS Reseller,
            Max(R.Customername)                       AS Customername,
            Max(R.eMail)                              AS eMail,
            Max(R.AppVersion)                         AS AppVersion,
            Max(H.idHistory)                          AS idHistory,
            Max(H.Result)                             AS tblHistory_Result,
            Max(H.Try)                                AS Try,
            Max(H.NextCheckLicence)                   AS NextCheckLicence,
            Max(CI.CompanyName)                       AS CompanyName,
            Max(CI.eMail)                             AS eMailCustomer,
            Max(CI.idCustomerInfo)                    AS idCustomerInfo,
            Max(CI.Country)                           AS Country,
            Max(CI.LastName)                          AS LastNameCustomer,
            Max(CIR.CompanyName)                      AS CompanyNameReseller,
            Max(CIR.eMail)                            AS eMailReseller,
            Max(CIR.idCustomerInfo)                   AS idCustomerInfoReseller,
            Max(CIR.LastName)                         AS LastNameReseller
    FROM   tblWASActivation A
            LEFT JOIN tblHistory H
                ON A.idWASActivation = H.idxWASActivation
            LEFT JOIN tblWASRequest R
                ON H.idxWASRequest = R.idWASRequest
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    GROUP  BY A.idWasActivation,
            A.Entrykey,
            A.Keytype,
            A.ModuleId,
            A.Projectname,
            A.IsLocked,
            A.Tries,
            A.Maxtries,
            A.Created,
            A.Modified,
            A.CreatedBy,
            A.ModifiedBy,
            A.Checklicencedays,
            A.Notice,
            A.ExternalGroup,
            A.ExternalId,
            A.IsAbused,
            A.ExpiresAt,
            A.ExpiresAfterDays,
            A.LicenceInfo,
            A.MaxVersion;    

CREATE VIEW vRequest
AS
    SELECT R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
            R.Created,
            R.CallerType,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller                   AS TheReseller,
            R.AppVersion,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            Max(H.Result)                AS tblHistory_Result,
            Max(H.Try)                   AS Try,
            Max(H.NextCheckLicence)      AS NextCheckLicence,
            Max(A.Notice)                AS Notice,
            Max(A.idWASActivation)       AS idWASActivation,
            Max(A.KeyType)               AS KeyType,
            Max(A.Tries)                 AS Tries,
            Max(A.MaxTries)              AS MaxTries,
            Max(A.IsLocked) AS IsLocked,
            Max(CI.CompanyName)          AS CompanyName,
            Max(CI.eMail)                AS eMailCustomer,
            Max(CI.idCustomerInfo)       AS idCustomerInfo,
            Max(CI.Country)              AS Country,
            Max(CI.LastName)             AS LastNameCustomer,
            Max(CIR.CompanyName)         AS CompanyNameReseller,
            Max(CIR.eMail)               AS eMailReseller,
            Max(CIR.idCustomerInfo)      AS idCustomerInfoReseller,
            Max(CIR.LastName)            AS LastNameReseller
    FROM   tblWASRequest R
            LEFT JOIN tblHistory H
                ON R.idWASRequest = H.idxWASRequest
            LEFT JOIN tblWASActivation A
                ON H.idxWASActivation = A.idWASActivation
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    GROUP  BY R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
            R.Created,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller,
            R.AppVersion,
            R.CallerType,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy;  


    CREATE VIEW vRequestex
AS
    SELECT R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
            R.Created,
            R.CallerType,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller                   AS TheReseller,
            R.AppVersion,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            Max(H.Result)                AS tblHistory_Result,
            Max(H.Try)                   AS Try,
            Max(H.NextCheckLicence)      AS NextCheckLicence,
            Max(A.Notice)                AS Notice,
            Max(A.idWASActivation)       AS idWASActivation,
            Max(A.KeyType)               AS KeyType,
            Max(A.Tries)                 AS Tries,
            Max(A.MaxTries)              AS MaxTries,
            Max(A.IsLocked)              AS IsLocked,
            Max(CI.CompanyName)          AS CompanyName,
            Max(CI.eMail)                AS eMailCustomer,
            Max(CI.idCustomerInfo)       AS idCustomerInfo,
            Max(CI.Country)              AS Country,
            Max(CI.LastName)             AS LastNameCustomer,
            Max(CIR.CompanyName)         AS CompanyNameReseller,
            Max(CIR.eMail)               AS eMailReseller,
            Max(CIR.idCustomerInfo)      AS idCustomerInfoReseller,
            Max(CIR.LastName)            AS LastNameReseller
    FROM   tblWASRequest R
            LEFT JOIN tblHistory H
                ON R.idWASRequest = H.idxWASRequest
            LEFT JOIN tblWASActivation A
                ON H.idxWASActivation = A.idWASActivation
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    WHERE  Ifnull(R.RequestType, 0) NOT IN ( 11, 12 )
    GROUP  BY R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
            R.Created,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller,
            R.AppVersion,
            R.CallerType,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy
    UNION
    SELECT R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
            R.Created,
            R.CallerType,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller                   AS TheReseller,
            R.AppVersion,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            NULL                         AS tblHistory_Result,
            NULL                         AS Try,
            NULL                         AS NextCheckLicence,
            Max(A.Notice)                AS Notice,
            Max(A.idWASActivation)       AS idWASActivation,
            Max(A.KeyType)               AS KeyType,
            Max(A.Tries)                 AS Tries,
            Max(A.MaxTries)              AS MaxTries,
            Max(A.IsLocked)              AS IsLocked,
            NULL                         AS CompanyName,
            NULL                         AS eMailCustomer,
            0                            AS idCustomerInfo,
            NULL                         AS Country,
            NULL                         AS LastNameCustomer,
            NULL                         AS CompanyNameReseller,
            NULL                         AS eMailReseller,
            0                            AS idCustomerInfoReseller,
            NULL                         AS LastNameReseller
    FROM   tblWASRequest R
            INNER JOIN tblWASActivation A
                    ON R.Projectname = A.Projectname
                    AND R.TheKey = A.Entrykey
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    WHERE  Ifnull(R.RequestType, 0) IN ( 11, 12 )
    GROUP  BY R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
            R.Created,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller,
            R.AppVersion,
            R.CallerType,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy;  


CREATE INDEX IDX_tblAnswer1 ON tblAnswer
(
	idxWASRequest ASC
);

CREATE INDEX IDX_tblBlacklist1 ON tblBlacklist
(
	Projectname ASC
);

CREATE INDEX IDX_tblHistory1 ON tblHistory
(
	idxWASRequest ASC
);

CREATE INDEX IDX_tblHistory2 ON tblHistory
(
	idxWASActivation ASC
);

CREATE INDEX IDX_tblInstcode1 ON tblInstcode
(
	idxWASRequest ASC
);

CREATE INDEX tblMData_Occurred ON tblMData
(
	Occurred ASC
);

CREATE INDEX IDX_tblToAcknowledge1 ON tblToAcknowledge
(
	idxWASRequest ASC
);

CREATE UNIQUE INDEX IDX_Username ON tblUser
(
	Username ASC
);

CREATE UNIQUE INDEX IDX_tblEntry2 ON tblWASActivation
(
	idWASActivation ASC
);

CREATE INDEX IDX_tblWASActivationKey ON tblWASActivation
(
	Projectname ASC,
	ModuleID ASC,
	Entrykey ASC
);

CREATE UNIQUE INDEX IDX_tblActivation1 ON tblWASRequest
(
	idWASRequest ASC
);

			
			
ALTER TABLE tblAccessListItem
    ADD CONSTRAINT FK_tblAccessListItem_tblAccessList
	FOREIGN KEY(idxAccessList) REFERENCES tblAccessList (idAccessList);
	
ALTER TABLE tblAnswer
    ADD CONSTRAINT FK_tblAnswer_tblWASRequest
	FOREIGN KEY(idxWASRequest) REFERENCES tblWASRequest (idWASRequest);	
	
ALTER TABLE tblCustomerInfoReferenceId
    ADD CONSTRAINT FK_tblCustomerInfoReferenceId_tblCustomerInfo
	FOREIGN KEY(idxCustomerInfo) REFERENCES tblCustomerInfo (idCustomerInfo);	

ALTER TABLE tblCustomerInfoWASActivation
    ADD CONSTRAINT FK_tblCustomerInfoWASActivation_tblCustomerInfo
	FOREIGN KEY(idxCustomerInfo) REFERENCES tblCustomerInfo (idCustomerInfo);	

ALTER TABLE tblCustomerInfoWASActivation
    ADD CONSTRAINT FK_tblCustomerInfoWASActivation_tblWASActivation
	FOREIGN KEY(idxWASActivation) REFERENCES tblWASActivation (idWASActivation);	
	
ALTER TABLE tblFieldMapping
    ADD CONSTRAINT FK_tblFieldMapping_tblShop
	FOREIGN KEY(idxShop) REFERENCES tblShop (idShop);	
	
ALTER TABLE tblHistory
    ADD CONSTRAINT FK_tblHistory_tblWASRequest
	FOREIGN KEY(idxWASRequest) REFERENCES tblWASRequest (idWASRequest);	
	
ALTER TABLE tblHistory
    ADD CONSTRAINT FK_tblHistory_tblWASActivation
	FOREIGN KEY(idxWASActivation) REFERENCES tblWASActivation (idWASActivation);	

ALTER TABLE tblInstcode
    ADD CONSTRAINT FK_tblInstcode_tblWASRequest
	FOREIGN KEY(idxWASRequest) REFERENCES tblWASRequest (idWASRequest);	

ALTER TABLE tblLicVal
    ADD CONSTRAINT FK_tblLicVal_tblLicValueSet
	FOREIGN KEY(idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);	

ALTER TABLE tblLicValue
    ADD CONSTRAINT FK_tblLicValue_tblLicValuePart
	FOREIGN KEY(idxLicValuePart) REFERENCES tblLicValuePart (idLicValuePart);	

ALTER TABLE tblLicValueGroup
    ADD CONSTRAINT FK_tblLicValueGroup_tblLicValueSet
	FOREIGN KEY(idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);	

ALTER TABLE tblLicValuePart
    ADD CONSTRAINT FK_tblLicValuePart_tblLicValueGroup
	FOREIGN KEY(idxLicValueGroup) REFERENCES tblLicValueGroup (idLicValueGroup);	

ALTER TABLE tblLVSActivation
    ADD CONSTRAINT FK_tblLVSActivation_tblLicValueSet
	FOREIGN KEY(idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);	
	
ALTER TABLE tblLVSActivation
    ADD CONSTRAINT FK_tblLVSActivation_tblWASActivation
	FOREIGN KEY(idxWASActivation) REFERENCES tblWASActivation (idWASActivation);	
	
ALTER TABLE tblLVSActivationSlot
    ADD CONSTRAINT FK_tblLVSActivationSlot_tblHistory
	FOREIGN KEY(idxHistory) REFERENCES tblHistory (idHistory);	
	
ALTER TABLE tblLVSActivationSlot
    ADD CONSTRAINT FK_tblLVSActivationSlot_tblLicValueSet
	FOREIGN KEY(idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);	
	
ALTER TABLE tblMData
    ADD CONSTRAINT FK_tblMData_tblMDataHead
	FOREIGN KEY(idxMDataHead) REFERENCES tblMDataHead (idMDataHead);	
	
ALTER TABLE tblMData
    ADD CONSTRAINT FK_tblMData_tblMDataSection
	FOREIGN KEY(idxMDataSection) REFERENCES tblMDataSection (idMDataSection);	
	
ALTER TABLE tblMDataHead
    ADD CONSTRAINT FK_tblMDataHead_tblWASActivation
	FOREIGN KEY(idxWASActivation) REFERENCES tblWASActivation (idWASActivation);	
	
ALTER TABLE tblNotice
    ADD CONSTRAINT FK_tblNotice_tblWASActivation
	FOREIGN KEY(idxWASActivation) REFERENCES tblWASActivation (idWASActivation);	
	
ALTER TABLE tblProjectUser
    ADD CONSTRAINT FK_tblProjectUser_tblProject
	FOREIGN KEY(idxProject) REFERENCES tblProject (idProject);	
	
ALTER TABLE tblProjectUser
    ADD CONSTRAINT FK_tblProjectUser_tblUser
	FOREIGN KEY(idxUser) REFERENCES tblUser (idUser);	

ALTER TABLE tblShopArticle
    ADD CONSTRAINT FK_tblShopArticle_tblProject
	FOREIGN KEY(idxProject) REFERENCES tblProject (idProject);	

ALTER TABLE tblShopArticle
    ADD CONSTRAINT FK_tblShopArticle_tblShop
	FOREIGN KEY(idxShop) REFERENCES tblShop (idShop);	

ALTER TABLE tblToAcknowledge
    ADD CONSTRAINT FK_tblToAcknowledge_tblWASRequest
	FOREIGN KEY(idxWASRequest) REFERENCES tblWASRequest (idWASRequest);	

ALTER TABLE tblUserAccessList
    ADD CONSTRAINT FK_tblUserAccessList_tblAccessList
	FOREIGN KEY(idxAccessList) REFERENCES tblAccessList (idAccessList);	

ALTER TABLE tblUserAccessList
    ADD CONSTRAINT FK_tblUserAccessList_tblUser
	FOREIGN KEY(idxUser) REFERENCES tblUser (idUser);	
	
";
								// Step 10000 builds the whole base schema in a single
								// multi-statement command: the tables, then the views, the indexes
								// and finally every foreign key as a separate ALTER TABLE. Because
								// the foreign keys are added only after all tables exist, the
								// CREATE TABLE order does not matter. Each view, however, must
								// come after the tables and views it reads; vActivation, vRequest
								// and vRequestex all read vCustomer and vReseller. Most tables use
								// an AUTO_INCREMENT integer key named id plus the table name, and
								// link columns named idx plus the target table name.
								command.CommandText = create;
								// vCustomer and vReseller split tblCustomerInfo by AddressType,
								// with NULL counted as 1. A row with AddressType NULL or 1 appears
								// only in vCustomer, a row with 2 only in vReseller, and any other
								// value in neither. vActivation and vRequest reduce their joins
								// with GROUP BY and Max per column, giving one row per activation
								// or per request. Each Max is taken on its own, so the values in
								// one output row need not come from the same joined request or
								// tblHistory row.
								command.ExecuteNonQuery();
								// vRequestex is a UNION of two selects. Requests whose RequestType
								// is not 11 or 12 (NULL counts as 0) are joined to activations
								// through tblHistory. Requests of type 11 or 12 are matched to
								// activations by equal Projectname and TheKey = Entrykey, with
								// tblHistory and customer columns returned as NULL and the two
								// customer ids as 0. UNION drops duplicate rows, and both selects
								// must list the same columns in the same order. Raising
								// currentVersion right after execution is what lets the following
								// checks run in the same call.
								currentVersion = 10000;
								// SetVersion receives the step number plus a version label and a
								// description. The next call starts from max(versionno) in
								// tblVersion, so every step number has to be larger than the one
								// before it.
								SetVersion(command, currentVersion, "Upgrade to 1.0.0", "Create empty database"); 
							}

							// Step 10001 seeds a user named admin with every permission flag set
							// to 1, English language, 50 grid rows, '10pt' font, DD/MM/YYYY dates,
							// fixed semicolon-separated DisplayFields lists and
							// TransactionPeriodInMonths -1. The insert has no existence check, and
							// tblUser has a unique index on Username. On a database that already
							// holds an admin row, this step would fail with a duplicate key and
							// the whole upgrade would roll back.
							if (currentVersion < 10001)
							{
								// insert admin
								sql = @"
INSERT INTO tblUser
            (Username,
             Password,
             FirstName,
             LastName,
             Alias,
             IsAdministrator,
             ViewAndModify,
             Tools,
             IsActive,
             ChangePassword,
             Language,
             GridRowCount,
             GridFontSize,
             DateFormat,
             DisplayFieldsWASRequest,
             DisplayFieldsWASActivation,
             ReportGenTimeOut,
			 CreateKeys,
			 Reports,
			 AllProjects,
			 ShowModulename,
			 Timezone,
			 TransactionPeriodInMonths,
			 Start_TransDistDur,
			 Start_TransHistDur,
             Created,
             CreatedBy)
VALUES      ('admin',
             '',
             'admin',
             'admin',
             'admin',
             1,
             1,
             1,
             1,
             1,
             'english',
             50,
             '10pt',
             'DD/MM/YYYY',
             '100;38;45;47;97;46;85;68;69;39;493;496',
             '39;35;37;36;46;85;70;203',
             NULL,
			 1,
			 1,
			 1,
			 1,
			 NULL,
			 -1,
			 'last30days',
			 'thisyear',
             NOW(),
             'installation');";

								command.CommandText = sql;
								command.ExecuteNonQuery();
								currentVersion = 10001;
								SetVersion(command, currentVersion, "Upgrade to 1.0.1", "Fill Admin User");
							}
							if (currentVersion < 10002)
							{
								// Step 10002 seeds tblLVSCtrl with 54 rows, all with Projectname
								// '*' and Sortorder NULL. Each row is identified by its Grouptype,
								// Parttype and Token and carries visibility, internal and
								// read-only flags, a Datatype code and a Caption. Grouptype
								// 0/Parttype 0 holds tokens 1 through 37. Grouptype 1/Parttype 1
								// holds ten tokens and 1/5 holds four. Combinations (0,3), (1,4)
								// and (2,2) get one row each. The table has no unique index, so
								// only the version gate keeps these rows from being inserted
								// twice.
								sql = @"
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,1 ,1 ,0 ,0 ,NULL ,1 ,'CopyProtectType'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,2 ,1 ,0 ,0 ,NULL ,0 ,'InstCode'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,3 ,1 ,0 ,0 ,NULL ,0 ,'OEM'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,4 ,1 ,0 ,0 ,NULL ,0 ,'Customer'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,5 ,1 ,0 ,0 ,NULL ,1 ,'Version'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,6 ,1 ,0 ,0 ,NULL ,0 ,'LicFileKey'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,7 ,0 ,1 ,0 ,NULL ,1 ,'CopyCheck'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,8 ,0 ,1 ,0 ,NULL ,0 ,'Filedate'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,9 ,1 ,0 ,0 ,NULL ,0 ,'TagValue'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,10 ,1 ,1 ,0 ,NULL ,1 ,'RunNo'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,11 ,0 ,1 ,1 ,NULL ,0 ,'LPR'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,12 ,1 ,0 ,0 ,NULL ,0 ,'Projectname'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,13 ,1 ,0 ,0 ,NULL ,0 ,'WebServiceURL'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,14 ,0 ,0 ,0 ,NULL ,3 ,'ShowWAStartPage'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,15 ,0 ,0 ,0 ,NULL ,3 ,'ShowWAProgressPage'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,16 ,0 ,0 ,0 ,NULL ,3 ,'ShowWAResultPage'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,17 ,1 ,0 ,0 ,NULL ,1 ,'LicenceVerification'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,18 ,1 ,0 ,0 ,NULL ,4 ,'NextVerification'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,19 ,1 ,1 ,0 ,NULL ,0 ,'VerificationID'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,20 ,1 ,0 ,0 ,NULL ,1 ,'SecurityLevel'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,21 ,1 ,0 ,0 ,NULL ,1 ,'TamperDetectionMode'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,22 ,1 ,0 ,0 ,NULL ,1 ,'TamperDetectionDays'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,23 ,1 ,0 ,0 ,NULL ,1 ,'TamperDetectionGraceTimes'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,24 ,1 ,0 ,0 ,NULL ,0 ,'TamperResetKey'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,25 ,1 ,0 ,0 ,NULL ,4 ,'EndVerification'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,26 ,0 ,1 ,0 ,NULL ,0 ,'IgnoredInstcodesTypes'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,27 ,0 ,1 ,1 ,NULL ,0 ,'WKE'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,28 ,0 ,1 ,1 ,NULL ,0 ,'PE'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,29 ,1 ,0 ,0 ,NULL ,3 ,'CheckLicChanged'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,30 ,1 ,0 ,0 ,NULL ,3 ,'Allow to use SetVal'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,31 ,1 ,0 ,0 ,NULL ,3 ,'Allow to change URL of WAS'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,32 ,1 ,0 ,0 ,NULL ,0 ,'VerificationProduct'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,33 ,1 ,0 ,0 ,NULL ,4 ,'RunNo Reset Limit'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,34 ,1 ,0 ,0 ,NULL ,0 ,'ApplicationCRC'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,35 ,1 ,0 ,0 ,NULL ,1 ,'ConcurrentUserLevel'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,36 ,1 ,0 ,0 ,NULL ,1 ,'explicitCheckInterval'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,0 ,37 ,1 ,0 ,0 ,NULL ,1 ,'diffPct'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,0 ,3 ,1 ,1 ,0 ,0 ,NULL ,0 ,'Key for Licence'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,1 ,1 ,0 ,0 ,NULL ,1 ,'TotalLicences'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,2 ,1 ,0 ,0 ,NULL ,4 ,'ExpiredOn'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,3 ,1 ,0 ,0 ,NULL ,1 ,'Demo'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,4 ,1 ,1 ,0 ,NULL ,0 ,'LicenceType'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,5 ,1 ,0 ,0 ,NULL ,1 ,'NoOfDays'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,6 ,1 ,0 ,0 ,NULL ,4 ,'MaxExpiredOn'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,7 ,1 ,0 ,0 ,NULL ,0 ,'ModuleName'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,8 ,1 ,0 ,0 ,NULL ,1 ,'Allow to deactivate'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,9 ,1 ,0 ,0 ,NULL ,0 ,'TagValueModule'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,1 ,10 ,1 ,0 ,0 ,NULL ,1 ,'WebActivation'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,4 ,1 ,1 ,0 ,0 ,NULL ,0 ,'Key for Module'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,5 ,1 ,1 ,0 ,0 ,NULL ,1 ,'UserType'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,5 ,2 ,1 ,0 ,0 ,NULL ,0 ,'Name'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,5 ,3 ,1 ,0 ,0 ,NULL ,1 ,'Deactivated'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,1 ,5 ,4 ,1 ,1 ,0 ,NULL ,4 ,'LastValidate'); 
INSERT INTO tblLVSCtrl 
	 (Projectname,Grouptype,Parttype,Token,isVisible,isInternal,isReadOnly,Sortorder,Datatype,Caption) 
VALUES ('*' ,2 ,2 ,1 ,1 ,0 ,0 ,NULL ,0 ,'Config');
";

								command.CommandText = sql;
								// ExecuteNonQuery sends all 54 INSERT statements as one batch. An
								// error in any of them throws and takes the rollback path, so the
								// version is not recorded.
								command.ExecuteNonQuery();
								currentVersion = 10002;
								// The description passed to SetVersion is only a label; later
								// calls compare against the number alone.
								SetVersion(command, currentVersion, "Upgrade to 1.0.2", "Fill LBSCtrl with values");
							}
				// Do changes for Version 6 Start		
							if (currentVersion < 10003)
							{
								// Step 10003 registers one shop with Active 1 and ten field
								// mappings for it. Each mapping finds the shop id with a subquery
								// on Name instead of assuming an auto-increment value. This
								// requires exactly one shop of that name, because a second one
								// would make the scalar subquery fail. Six mappings name a form
								// control directly and leave XPath empty. Four use Control 'XML'
								// with an XPath below a cbt-prefixed LicenseeContact element.
								sql = @"
INSERT INTO tblShop (Name, Description, Active) VALUES ('cleverbridge', 'cleverbridge advanced e-commerce', 1);
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Quantity', 'QUANTITY', '');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'ShopID', 'PRODUCT_ID', '');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Email', 'EMAIL', '');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Company', 'COMPANY', '');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Firstname', 'FIRSTNAME', '');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Lastname', 'LASTNAME', '');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Street', 'XML', '//cbt:LicenseeContact/cbt:Street1');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'PostalCode', 'XML', '//cbt:LicenseeContact/cbt:PostalCode');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'City', 'XML', '//cbt:LicenseeContact/cbt:City');
INSERT INTO tblFieldMapping (idxShop, Field, Control, XPath) VALUES ( (SELECT idShop FROM tblShop WHERE Name = 'cleverbridge'), 'Country', 'XML', '//cbt:LicenseeContact/cbt:Country');
";
								command.CommandText = sql;
								// The mapping subqueries read the shop row inserted earlier in the
								// same batch, so the shop INSERT has to stay first in the text.
								command.ExecuteNonQuery();
								// This step records 60000 rather than 10003, and no step is
								// numbered in between. A database at 10002 therefore runs this
								// step and then continues with 60001 in the same call.
								currentVersion = 60000;
								SetVersion(command, currentVersion, "Upgrade to 6.0.0", "Fill Cleverbridge Shop");

							}

							// Step 60001 adds tblUser.DefaultView, backfills it, and creates or
							// recreates the stored procedure lpCopyLicenseFile.
							if (currentVersion < 60001)
							{
								// DefaultView
								log.Debug("update to version 6.0.1..");
                                // existsField guards both the column add and its backfill, so a
                                // database that already has DefaultView skips them. The procedure
                                // below is recreated either way.
                                if (!existsField(command,"tblUser","DefaultView")){
                                    sql = "ALTER TABLE tblUser ADD DefaultView nvarchar(40);";
                                    command.CommandText = sql;
#pragma warning disable 812
                                    command.ExecuteNonQuery();
#pragma warning restore 812
                                    // Gives every user whose DefaultView is NULL or empty the
                                    // value 'extended'. Right after the ALTER, that is every
                                    // existing row, because the new column has no default and
                                    // starts as NULL.
                                    sql = @"
UPDATE tblUser
SET DefaultView = 'extended'
WHERE Ifnull(DefaultView, '') = ''";
                                    command.CommandText = sql;
#pragma warning disable 812
                                    command.ExecuteNonQuery();
#pragma warning restore 812
                                }
								// lpCopyLicenseFile copies a license value set. It first looks for
								// an activation with the given entry key in the project of the
								// activation linked to the source set. If there is none, it
								// inserts one copied from that linked activation, with the new key
								// and the caller as CreatedBy. It then copies the tblLicValueSet
								// row, links the copy to the activation in tblLVSActivation,
								// copies every tblLicVal row of the source set under the new id,
								// and returns that id through the OUT parameter. DROP ... IF
								// EXISTS lets a rerun replace the procedure instead of failing on
								// an existing name.
								string createProcedureSql = @"
DROP Procedure if exists lpCopyLicenseFile;

DELIMITER //
CREATE PROCEDURE lpCopyLicenseFile (IN xxidLicValueSet INT,
                                     IN xxEntrykey      VARCHAR(255),
                                     IN xxUsername      VARCHAR(255),
									OUT idLicValueSetNew INT)
BEGIN
	DECLARE xxResult INT;
	DECLARE xxidWASActivation INT;
	DECLARE xxidLicValueSetNew INT;

	SET xxResult = -1;
	SET xxidWASActivation =(SELECT idWASActivation
		  				FROM   tblWASActivation
						WHERE  Entrykey = xxEntrykey
                            AND Projectname = (SELECT A.Projectname
                                                FROM tblWASActivation A INNER JOIN tblLVSActivation L
											ON A.idWASActivation = L.idxWASActivation
                                                WHERE L.idxLicValueSet = xxidLicValueSet)
						LIMIT 1);
	IF xxidWASActivation IS NULL THEN
		INSERT INTO tblWASActivation
                        (Entrykey,
                         Projectname,
                         ModuleId,
                         Keytype,
                         IsLocked,
                         Maxtries,
                         CheckLicenceDays,
                         Created,
                         CreatedBy)
            (SELECT xxEntrykey,
                    Projectname,
                    ModuleId,
                    Keytype,
                    IsLocked,
                    Maxtries,
                    CheckLicenceDays,
                    NOW(),
                    xxUsername
             FROM   tblWASActivation A
                    INNER JOIN tblLVSActivation L
                            ON A.idWASActivation = L.idxWASActivation
             WHERE  L.idxLicValueSet = xxidLicValueSet);

		SET xxidWASActivation = LAST_INSERT_ID();
	END IF;

    INSERT INTO tblLicValueSet
                  (LVSName,
                   LVSSource,
                   SourceType,
                   Created,
                   CreatedBy)
      (SELECT LVSName,
              LVSSource,
              SourceType,
              NOW(),
              xxUsername
       FROM   tblLicValueSet
       WHERE  idLicValueSet = xxidLicValueSet);

    SET xxidLicValueSetNew = LAST_INSERT_ID();

	INSERT INTO tblLVSActivation
                  (idxWASActivation,
                   idxLicValueSet,
                   Created,
                   CreatedBy)
	VALUES      (xxidWASActivation,
                   xxidLicValueSetNew,
                   NOW(),
                   xxUsername);

	INSERT INTO tblLicVal
                  (idxLicValueSet,
                   Grouptype,
                   ModuleId,
                   Parttype,
                   PartId,
                   Partname,
                   LVToken,
                   LVName,
                   LVValue,
                   Modifier,
                   LVChangeValue,
                   IsVisible,
                   IsSystem,
                   Tag,
                   LastApplied,
                   Created,
                   CreatedBy)
      (SELECT xxidLicValueSetNew,
              Grouptype,
              ModuleId,
              Parttype,
              PartId,
              Partname,
              LVToken,
              LVName,
              LVValue,
              Modifier,
              LVChangeValue,
              IsVisible,
              IsSystem,
              Tag,
              LastApplied,
              NOW(),
              xxUsername
       FROM   tblLicVal
       WHERE  idxLicValueSet = xxidLicValueSet);

	SET xxResult = xxidLicValueSetNew;

	SET idLicValueSetNew = xxResult;
END //
DELIMITER ;";
								// MySqlScript is used here instead of the shared command because
								// the text contains DELIMITER directives. MySqlScript interprets
								// them, so the semicolons inside the procedure body do not end the
								// CREATE PROCEDURE statement early.
								MySqlScript script = new MySqlScript(connection, createProcedureSql);
#pragma warning disable 812
								// Execute runs the DROP, then the whole CREATE PROCEDURE as one
								// statement ending at the // delimiter, then switches the
								// delimiter back to a semicolon.
								script.Execute();
#pragma warning restore 812
								currentVersion = 60001;
								SetVersion(command, currentVersion, "Upgrade to 6.0.1", "DefaultView in tblUser");

							}

							if (currentVersion < 60002)
							{
								log.Debug("update to version 6.0.2..");
								// Step 60002 adds a user named supervisor with all permission
								// flags set to 1, a fixed Password string and 'hosting
								// installation' as CreatedBy and ModifiedBy. The SELECT ... FROM
								// dual WHERE NOT EXISTS form inserts the row only when no
								// supervisor exists, so unlike the admin seed this step does not
								// fail when the name is taken. LIMIT 1 caps the insert at a single
								// row.
								sql = @"
INSERT INTO tblUser
				   (Username
				   ,Password
				   ,FirstName
				   ,LastName
				   ,Alias
				   ,eMail
				   ,IsAdministrator
				   ,ViewAndModify
				   ,Tools
				   ,CreateKeys
				   ,Reports
				   ,IsActive
				   ,ChangePassword
				   ,Language
				   ,LastLogin
				   ,GridRowCount
				   ,GridFontSize
				   ,DateFormat
				   ,DisplayFieldsWASRequest
				   ,DisplayFieldsWASActivation
				   ,ReportGenTimeOut
				   ,Created
				   ,CreatedBy
				   ,Modified
				   ,ModifiedBy
				   ,DefaultProject)
			 select
				   'supervisor'
				   ,'30E26236D4CC5CF12A373F45CBB812949A63AC05'
				   ,NULL
				   ,NULL
				   ,NULL
				   ,NULL
				   ,1
				   ,1
				   ,1
				   ,1
				   ,1
				   ,1
				   ,1
				   ,'english'
				   ,NULL
				   ,50
				   ,'8pt'
				   ,'DD/MM/YYYY'
				   ,'100;38;45;47;97;46;85;68;69;39;493;496'
				   ,'39;35;37;36;46;85;70;89'
				   ,NULL
				   ,now()
				   ,'hosting installation'
				   ,now()
				   ,'hosting installation'
				   ,null
				from dual
WHERE NOT EXISTS (SELECT * FROM tblUser 
      WHERE Username='supervisor') 
LIMIT 1 				   
";
								command.CommandText = sql;
								// When supervisor already exists the statement affects zero rows.
								// That is not an error, so the version is still recorded.
								command.ExecuteNonQuery();
								currentVersion = 60002;
								SetVersion(command, currentVersion, "Upgrade to 6.0.2", "Provide a supervisor account");

							}
							if (currentVersion < 60003)
							{
								// "IntervalValue" in tblSecuritySettings 
								log.Debug("update to version 6.0.3..");
								// Step 60003 renames Interval to IntervalValue only where the old
								// column is still present. A database created by step 10000
								// already has IntervalValue, so there the step only records the
								// version.
								if (existsField(command, "tblSecuritySettings", "Interval"))
								{
									// old column exists
									sql = "ALTER TABLE `tblSecuritySettings` CHANGE COLUMN `Interval` `IntervalValue` int NULL;";
									// Interval is quoted with backticks because INTERVAL is a
									// reserved word in MySQL. CHANGE COLUMN renames the column and
									// redefines it as int NULL in one statement, keeping the
									// stored values.
									command.CommandText = sql;
									 // Runs only inside the existence check, because CHANGE COLUMN
									 // on a missing Interval column would throw and roll back the
									 // whole upgrade.
									 command.ExecuteNonQuery();
								}
								currentVersion = 60003;
								SetVersion(command, currentVersion, "Upgrade to 6.0.3", "Rename Interval to IntervalValue in tblSecuritySettings");

							}
							if (currentVersion < 60004)
							{
								// "Created" and "Modified" are given if LVKeyfile is offline generated
								log.Debug("update to version 6.0.4..");
								// Step 60004 lets the server fill the timestamps of tblLicVal,
								// tblLVSActivation and tblLicValueSet. Created defaults to the
								// insert time, and Modified is set whenever a row is updated.
								// MODIFY COLUMN redefines the column whatever its current form, so
								// no existence checks are needed, and existing Created values are
								// kept.
								sql = @"
ALTER TABLE tblLicVal MODIFY COLUMN Created datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblLicVal MODIFY COLUMN Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP;

ALTER TABLE tblLVSActivation MODIFY COLUMN Created datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblLVSActivation MODIFY COLUMN Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP;

ALTER TABLE tblLicValueSet MODIFY COLUMN Created datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblLicValueSet MODIFY COLUMN Modified datetime NULL ON UPDATE CURRENT_TIMESTAMP;
";
								command.CommandText = sql;
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								currentVersion = 60004;
								SetVersion(command, currentVersion, "Upgrade to 6.0.4", "In tblLicValueSet, tblLVSActivation and tblLicVal created and modified will be set by the server");

							}
							if (currentVersion < 60005)
							{
								// new column "LVState" to store the state of a file (analog the state of a posted activation
								log.Debug("update to version 6.0.5..");
								// Step 60005 adds tblLicValueSet.LVState. The base schema from
								// step 10000 already defines it, so on such databases the guard
								// skips the ALTER and only the version is recorded.
								if (!existsField(command, "tblLicValueSet", "LVState"))
								{
									sql = "ALTER TABLE tblLicValueSet ADD LVState int NULL;";
									command.CommandText = sql;
#pragma warning disable 812
									// Added without a default, so LVState is NULL on every
									// existing value set.
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60005;
								SetVersion(command, currentVersion, "Upgrade to 6.0.5", "New field LVState in tblLicValueSet");

							}
							if (currentVersion < 60010)
							{
								// Step 60010 adds the AllowManualProductActivation flag to
								// tblUser. Existing users start at 0; step 60017 later sets it to
								// 1 for users with CreateKeys set.
								log.Debug("update to version 6.0.10..");
								// tblUser::AllowManualProductActivation
								if (!existsField(command, "tblUser", "AllowManualProductActivation"))
								{
									// The column is created with DEFAULT 0, which MySQL also
									// writes into existing rows when the column is added.
									sql = "ALTER TABLE tblUser ADD AllowManualProductActivation boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60010;
								SetVersion(command, currentVersion, "Upgrade to 6.0.10", "Added field AllowManualProductActivation in tblUser");

							}
							if (currentVersion < 60011)
							{
								// Step 60011 adds seven boolean permission columns to tblUser,
								// each defaulting to 0 and each with its own guard. A database
								// that already has some of them gets only the missing ones.
								log.Debug("update to version 6.0.11..");
								// "DeactivateLicenseUsage","ModifyNotes","CreateAddressOrReseller","Metrics" in tblUser 
								if (!existsField(command, "tblUser", "DeactivateLicenseUsage"))
								{
									sql = "ALTER TABLE tblUser ADD DeactivateLicenseUsage boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "ModifyNotes"))
								{
									sql = "ALTER TABLE tblUser ADD ModifyNotes boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "CreateAddressOrReseller"))
								{
									sql = "ALTER TABLE tblUser ADD CreateAddressOrReseller boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "Metrics"))
								{
									sql = "ALTER TABLE tblUser ADD Metrics boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								// ModifyKey, DeleteKeyAddressReseller and ModifyLicenseFiles
								// follow the same pattern as the first four columns: added only if
								// missing, default 0, and set to 1 for all users by step 60017.
								if (!existsField(command, "tblUser", "ModifyKey"))
								{
									sql = "ALTER TABLE tblUser ADD ModifyKey boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "DeleteKeyAddressReseller"))
								{
									sql = "ALTER TABLE tblUser ADD DeleteKeyAddressReseller boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "ModifyLicenseFiles"))
								{
									sql = "ALTER TABLE tblUser ADD ModifyLicenseFiles boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60011;
								SetVersion(command, currentVersion, "Upgrade to 6.0.11", "Added tblUser fields DeactivateLicenseUsage,ModifyNotes,CreateAddressOrReseller,Metrics,ModifyKey");

							}
							if (currentVersion < 60012)
							{
								// Step 60012 adds Start_TypeOfSearch as a nullable text column, so
								// existing users keep NULL until a value is saved.
								log.Debug("update to version 6.0.12..");
								// "Start_TypeOfSearch" in tblUser 
								if (!existsField(command, "tblUser", "Start_TypeOfSearch"))
								{
									sql = "ALTER TABLE tblUser ADD Start_TypeOfSearch NVARCHAR(255) DEFAULT NULL;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60012;
								SetVersion(command, currentVersion, "Upgrade to 6.0.12", "Added tblUser fields Start_TypeOfSearch");

							}
							if (currentVersion < 60013)
							{
								// add field IsAutomatedNotice to tblNotice
								// set the new field in all entries to 0
								// set the new field in all entries missing, which are coded in ASMan
								// add field AutomatedNotice in tblUser
								// set the new field in all entries to 0
								log.Debug("update to version 6.0.13..");
								// Step 60013 adds IsAutomatedNotice to tblNotice and
								// AutomatedNotice to tblUser. Each backfill runs only when its
								// column is newly added, so on a table that already has the column
								// the flags are not recomputed.
								if (!existsField(command, "tblNotice", "IsAutomatedNotice"))
								{
									sql = "ALTER TABLE tblNotice ADD IsAutomatedNotice boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									// Classifies existing notices by their leading text: a notice
									// starting with one of the five listed phrases gets 1, all
									// others get 0. The patterns have no leading wildcard, so
									// 'Unchecked option: X' matches only its own pattern, not
									// 'Checked option:%'. A NULL Text makes every LIKE NULL, and
									// if() then yields 0.
									sql = @"
UPDATE tblNotice 
SET IsAutomatedNotice = if(text like 'Deactivate license:%'
or text like 'Regular license check (days) changed to%'
or text like 'Maximum Key / ID usage changed from%'
or text like 'Unchecked option:%'
or text like 'Checked option:%', 1, 0);";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								// The column gets DEFAULT 0 and is then set to 0 on every row, so
								// each existing user starts with AutomatedNotice off. Step 60017
								// later turns it on for all users.
								if (!existsField(command, "tblUser", "AutomatedNotice"))
								{
									sql = "ALTER TABLE tblUser ADD AutomatedNotice boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									sql = "UPDATE tblUser SET AutomatedNotice = 0";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60013;
								SetVersion(command, currentVersion, "Upgrade to 6.0.13", "Added tblNotice::IsAutomatedNotice and tblUser::AutomatedNotice ");

							}
							if (currentVersion < 60014)
							{
								// tblUser::AllAddresses, AddressesWithKey, AddressesWithoutKey
								log.Debug("update to version 6.0.14..");
								// Step 60014 adds three address-visibility flags to tblUser, each
								// followed by an update that sets it to 0 on every row. Step 60017
								// later sets AddressesWithKey to 1 for all users but leaves
								// AllAddresses and AddressesWithoutKey at 0.
								if (!existsField(command, "tblUser", "AllAddresses"))
								{
									sql = "ALTER TABLE tblUser ADD AllAddresses boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									sql = "UPDATE tblUser SET AllAddresses = 0";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "AddressesWithKey"))
								{
									sql = "ALTER TABLE tblUser ADD AddressesWithKey boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									sql = "UPDATE tblUser SET AddressesWithKey = 0";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUser", "AddressesWithoutKey"))
								{
									sql = "ALTER TABLE tblUser ADD AddressesWithoutKey boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									sql = "UPDATE tblUser SET AddressesWithoutKey = 0";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60014;
								SetVersion(command, currentVersion, "Upgrade to 6.0.14", "Added AllAddresses,AddressesWithKey,AddressesWithoutKey in tblUser");

							}
							if (currentVersion < 60015)
							{
								log.Debug("update to version 6.0.15..");
								// tblGeoLocationData
								if (!existsTable(command, "tblGeoLocationData"))
								{
									// Step 60015 creates tblGeoLocationData, with a country code,
									// country name and a latitude/longitude pair per row. The
									// table is filled only in the same branch that created it, so
									// a rerun never duplicates its rows.
									sql = @"
CREATE TABLE tblGeoLocationData (
  idGeoLocationData int(11) NOT NULL AUTO_INCREMENT,
  CountryCode varchar(10) DEFAULT NULL,
  Country varchar(100) DEFAULT NULL,
  Latitude double DEFAULT NULL,
  Longitude double DEFAULT NULL,
  PRIMARY KEY (idGeoLocationData)
)";
									// CREATE TABLE runs on the shared command before the fill, so
									// the inserts below run only after this statement succeeded.
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									// One row per two-letter country code, in alphabetical code
									// order. Latitude and longitude are decimal degrees, negative
									// for south and west, and the row for code UM has NULL
									// coordinates. Apostrophes inside names are written doubled,
									// as SQL string literals require.
									string fill = @"
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Andorra', 42.546245, 1.601554, 'AD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('United Arab Emirates', 23.424076, 53.847818, 'AE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Afghanistan', 33.93911, 67.709953, 'AF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Antigua and Barbuda', 17.060816, -61.796428, 'AG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Anguilla', 18.220554, -63.068615, 'AI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Albania', 41.153332, 20.168331, 'AL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Armenia', 40.069099, 45.038189, 'AM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Netherlands Antilles', 12.226079, -69.060087, 'AN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Angola', -11.202692, 17.873887, 'AO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Antarctica', -75.250973, -0.071389, 'AQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Argentina', -38.416097, -63.616672, 'AR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('American Samoa', -14.270972, -170.132217, 'AS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Austria', 47.516231, 14.550072, 'AT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Australia', -25.274398, 133.775136, 'AU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Aruba', 12.52111, -69.968338, 'AW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Azerbaijan', 40.143105, 47.576927, 'AZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bosnia and Herzegovina', 43.915886, 17.679076, 'BA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Barbados', 13.193887, -59.543198, 'BB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bangladesh', 23.684994, 90.356331, 'BD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Belgium', 50.503887, 4.469936, 'BE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Burkina Faso', 12.238333, -1.561593, 'BF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bulgaria', 42.733883, 25.48583, 'BG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bahrain', 25.930414, 50.637772, 'BH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Burundi', -3.373056, 29.918886, 'BI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Benin', 9.30769, 2.315834, 'BJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bermuda', 32.321384, -64.75737, 'BM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Brunei', 4.535277, 114.727669, 'BN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bolivia', -16.290154, -63.588653, 'BO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Brazil', -14.235004, -51.92528, 'BR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bahamas', 25.03428, -77.39628, 'BS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bhutan', 27.514162, 90.433601, 'BT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Bouvet Island', -54.423199, 3.413194, 'BV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Botswana', -22.328474, 24.684866, 'BW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Belarus', 53.709807, 27.953389, 'BY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Belize', 17.189877, -88.49765, 'BZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Canada', 56.130366, -106.346771, 'CA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cocos [Keeling] Islands', -12.164165, 96.870956, 'CC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Congo [DRC]', -4.038333, 21.758664, 'CD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Central African Republic', 6.611111, 20.939444, 'CF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Congo [Republic]', -0.228021, 15.827659, 'CG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Switzerland', 46.818188, 8.227512, 'CH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Côte d''Ivoire', 7.539989, -5.54708, 'CI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cook Islands', -21.236736, -159.777671, 'CK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Chile', -35.675147, -71.542969, 'CL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cameroon', 7.369722, 12.354722, 'CM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('China', 35.86166, 104.195397, 'CN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Colombia', 4.570868, -74.297333, 'CO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Costa Rica', 9.748917, -83.753428, 'CR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cuba', 21.521757, -77.781167, 'CU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cape Verde', 16.002082, -24.013197, 'CV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Christmas Island', -10.447525, 105.690449, 'CX');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cyprus', 35.126413, 33.429859, 'CY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Czech Republic', 49.817492, 15.472962, 'CZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Germany', 51.165691, 10.451526, 'DE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Djibouti', 11.825138, 42.590275, 'DJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Denmark', 56.26392, 9.501785, 'DK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Dominica', 15.414999, -61.370976, 'DM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Dominican Republic', 18.735693, -70.162651, 'DO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Algeria', 28.033886, 1.659626, 'DZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ecuador', -1.831239, -78.183406, 'EC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Estonia', 58.595272, 25.013607, 'EE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Egypt', 26.820553, 30.802498, 'EG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Western Sahara', 24.215527, -12.885834, 'EH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Eritrea', 15.179384, 39.782334, 'ER');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Spain', 40.463667, -3.74922, 'ES');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ethiopia', 9.145, 40.489673, 'ET');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Finland', 61.92411, 25.748151, 'FI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Fiji', -16.578193, 179.414413, 'FJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Falkland Islands [Islas Malvinas]', -51.796253, -59.523613, 'FK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Micronesia', 7.425554, 150.550812, 'FM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Faroe Islands', 61.892635, -6.911806, 'FO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('France', 46.227638, 2.213749, 'FR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gabon', -0.803689, 11.609444, 'GA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('United Kingdom', 55.378051, -3.435973, 'GB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Grenada', 12.262776, -61.604171, 'GD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Georgia', 42.315407, 43.356892, 'GE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('French Guiana', 3.933889, -53.125782, 'GF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guernsey', 49.465691, -2.585278, 'GG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ghana', 7.946527, -1.023194, 'GH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gibraltar', 36.137741, -5.345374, 'GI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Greenland', 71.706936, -42.604303, 'GL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gambia', 13.443182, -15.310139, 'GM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guinea', 9.945587, -9.696645, 'GN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guadeloupe', 16.995971, -62.067641, 'GP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Equatorial Guinea', 1.650801, 10.267895, 'GQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Greece', 39.074208, 21.824312, 'GR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('South Georgia and the South Sandwich Islands', -54.429579, -36.587909, 'GS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guatemala', 15.783471, -90.230759, 'GT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guam', 13.444304, 144.793731, 'GU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guinea-Bissau', 11.803749, -15.180413, 'GW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Guyana', 4.860416, -58.93018, 'GY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Gaza Strip', 31.354676, 34.308825, 'GZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Hong Kong', 22.396428, 114.109497, 'HK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Heard Island and McDonald Islands', -53.08181, 73.504158, 'HM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Honduras', 15.199999, -86.241905, 'HN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Croatia', 45.1, 15.2, 'HR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Haiti', 18.971187, -72.285215, 'HT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Hungary', 47.162494, 19.503304, 'HU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Indonesia', -0.789275, 113.921327, 'ID');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ireland', 53.41291, -8.24389, 'IE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Israel', 31.046051, 34.851612, 'IL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Isle of Man', 54.236107, -4.548056, 'IM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('India', 20.593684, 78.96288, 'IN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('British Indian Ocean Territory', -6.343194, 71.876519, 'IO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Iraq', 33.223191, 43.679291, 'IQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Iran', 32.427908, 53.688046, 'IR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Iceland', 64.963051, -19.020835, 'IS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Italy', 41.87194, 12.56738, 'IT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Jersey', 49.214439, -2.13125, 'JE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Jamaica', 18.109581, -77.297508, 'JM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Jordan', 30.585164, 36.238414, 'JO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Japan', 36.204824, 138.252924, 'JP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kenya', -0.023559, 37.906193, 'KE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kyrgyzstan', 41.20438, 74.766098, 'KG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cambodia', 12.565679, 104.990963, 'KH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kiribati', -3.370417, -168.734039, 'KI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Comoros', -11.875001, 43.872219, 'KM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Kitts and Nevis', 17.357822, -62.782998, 'KN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('North Korea', 40.339852, 127.510093, 'KP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('South Korea', 35.907757, 127.766922, 'KR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kuwait', 29.31166, 47.481766, 'KW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Cayman Islands', 19.513469, -80.566956, 'KY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kazakhstan', 48.019573, 66.923684, 'KZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Laos', 19.85627, 102.495496, 'LA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Lebanon', 33.854721, 35.862285, 'LB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Lucia', 13.909444, -60.978893, 'LC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Liechtenstein', 47.166, 9.555373, 'LI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sri Lanka', 7.873054, 80.771797, 'LK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Liberia', 6.428055, -9.429499, 'LR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Lesotho', -29.609988, 28.233608, 'LS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Lithuania', 55.169438, 23.881275, 'LT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Luxembourg', 49.815273, 6.129583, 'LU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Latvia', 56.879635, 24.603189, 'LV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Libya', 26.3351, 17.228331, 'LY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Morocco', 31.791702, -7.09262, 'MA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Monaco', 43.750298, 7.412841, 'MC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Moldova', 47.411631, 28.369885, 'MD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Montenegro', 42.708678, 19.37439, 'ME');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Madagascar', -18.766947, 46.869107, 'MG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Marshall Islands', 7.131474, 171.184478, 'MH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Macedonia [FYROM]', 41.608635, 21.745275, 'MK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mali', 17.570692, -3.996166, 'ML');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Myanmar [Burma]', 21.913965, 95.956223, 'MM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mongolia', 46.862496, 103.846656, 'MN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Macau', 22.198745, 113.543873, 'MO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Northern Mariana Islands', 17.33083, 145.38469, 'MP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Martinique', 14.641528, -61.024174, 'MQ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mauritania', 21.00789, -10.940835, 'MR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Montserrat', 16.742498, -62.187366, 'MS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Malta', 35.937496, 14.375416, 'MT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mauritius', -20.348404, 57.552152, 'MU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Maldives', 3.202778, 73.22068, 'MV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Malawi', -13.254308, 34.301525, 'MW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mexico', 23.634501, -102.552784, 'MX');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Malaysia', 4.210484, 101.975766, 'MY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mozambique', -18.665695, 35.529562, 'MZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Namibia', -22.95764, 18.49041, 'NA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('New Caledonia', -20.904305, 165.618042, 'NC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Niger', 17.607789, 8.081666, 'NE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Norfolk Island', -29.040835, 167.954712, 'NF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nigeria', 9.081999, 8.675277, 'NG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nicaragua', 12.865416, -85.207229, 'NI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Netherlands', 52.132633, 5.291266, 'NL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Norway', 60.472024, 8.468946, 'NO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nepal', 28.394857, 84.124008, 'NP');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Nauru', -0.522778, 166.931503, 'NR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Niue', -19.054445, -169.867233, 'NU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('New Zealand', -40.900557, 174.885971, 'NZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Oman', 21.512583, 55.923255, 'OM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Panama', 8.537981, -80.782127, 'PA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Peru', -9.189967, -75.015152, 'PE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('French Polynesia', -17.679742, -149.406843, 'PF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Papua New Guinea', -6.314993, 143.95555, 'PG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Philippines', 12.879721, 121.774017, 'PH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Pakistan', 30.375321, 69.345116, 'PK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Poland', 51.919438, 19.145136, 'PL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Pierre and Miquelon', 46.941936, -56.27111, 'PM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Pitcairn Islands', -24.703615, -127.439308, 'PN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Puerto Rico', 18.220833, -66.590149, 'PR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Palestinian Territories', 31.952162, 35.233154, 'PS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Portugal', 39.399872, -8.224454, 'PT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Palau', 7.51498, 134.58252, 'PW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Paraguay', -23.442503, -58.443832, 'PY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Qatar', 25.354826, 51.183884, 'QA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Réunion', -21.115141, 55.536384, 'RE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Romania', 45.943161, 24.96676, 'RO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Serbia', 44.016521, 21.005859, 'RS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Russia', 61.52401, 105.318756, 'RU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Rwanda', -1.940278, 29.873888, 'RW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saudi Arabia', 23.885942, 45.079162, 'SA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Solomon Islands', -9.64571, 160.156194, 'SB');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Seychelles', -4.679574, 55.491977, 'SC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sudan', 12.862807, 30.217636, 'SD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sweden', 60.128161, 18.643501, 'SE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Singapore', 1.352083, 103.819836, 'SG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Helena', -24.143474, -10.030696, 'SH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Slovenia', 46.151241, 14.995463, 'SI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Svalbard and Jan Mayen', 77.553604, 23.670272, 'SJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Slovakia', 48.669026, 19.699024, 'SK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Sierra Leone', 8.460555, -11.779889, 'SL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('San Marino', 43.94236, 12.457777, 'SM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Senegal', 14.497401, -14.452362, 'SN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Somalia', 5.152149, 46.199616, 'SO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Suriname', 3.919305, -56.027783, 'SR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('São Tomé and Príncipe', 0.18636, 6.613081, 'ST');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('El Salvador', 13.794185, -88.89653, 'SV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Syria', 34.802075, 38.996815, 'SY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Swaziland', -26.522503, 31.465866, 'SZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Turks and Caicos Islands', 21.694025, -71.797928, 'TC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Chad', 15.454166, 18.732207, 'TD');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('French Southern Territories', -49.280366, 69.348557, 'TF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Togo', 8.619543, 0.824782, 'TG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Thailand', 15.870032, 100.992541, 'TH');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tajikistan', 38.861034, 71.276093, 'TJ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tokelau', -8.967363, -171.855881, 'TK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Timor-Leste', -8.874217, 125.727539, 'TL');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Turkmenistan', 38.969719, 59.556278, 'TM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tunisia', 33.886917, 9.537499, 'TN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tonga', -21.178986, -175.198242, 'TO');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Turkey', 38.963745, 35.243322, 'TR');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Trinidad and Tobago', 10.691803, -61.222503, 'TT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tuvalu', -7.109535, 177.64933, 'TV');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Taiwan', 23.69781, 120.960515, 'TW');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Tanzania', -6.369028, 34.888822, 'TZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Ukraine', 48.379433, 31.16558, 'UA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Uganda', 1.373333, 32.290275, 'UG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('U.S. Minor Outlying Islands', null, null, 'UM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('United States', 37.09024, -95.712891, 'US');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Uruguay', -32.522779, -55.765835, 'UY');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Uzbekistan', 41.377491, 64.585262, 'UZ');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Vatican City', 41.902916, 12.453389, 'VA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Saint Vincent and the Grenadines', 12.984305, -61.287228, 'VC');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Venezuela', 6.42375, -66.58973, 'VE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('British Virgin Islands', 18.420695, -64.639968, 'VG');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('U.S. Virgin Islands', 18.335765, -64.896335, 'VI');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Vietnam', 14.058324, 108.277199, 'VN');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Vanuatu', -15.376706, 166.959158, 'VU');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Wallis and Futuna', -13.768752, -177.156097, 'WF');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Samoa', -13.759029, -172.104629, 'WS');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Kosovo', 42.602636, 20.902977, 'XK');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Yemen', 15.552727, 48.516388, 'YE');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Mayotte', -12.8275, 45.166244, 'YT');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('South Africa', -30.559482, 22.937506, 'ZA');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Zambia', -13.133897, 27.849332, 'ZM');
INSERT INTO tblGeoLocationData(Country, Latitude, Longitude, CountryCode) VALUES ('Zimbabwe', -19.015438, 29.154857, 'ZW');";

									// MySqlScript splits this text at the semicolons and runs the
									// inserts one after another on the connection.
									MySqlScript script = new MySqlScript(connection, fill);
#pragma warning disable 812
									script.Execute();
#pragma warning restore 812
								}
								currentVersion = 60015;
								SetVersion(command, currentVersion, "Upgrade to 6.0.15", "Added table tblGeoLocationData");

							}
                            
							if (currentVersion < 60016)
							{
								// UserTheme in tblUser
								log.Debug("update to version 6.0.16..");
								// Step 60016 adds tblUser.UserTheme with default 'Material' and
								// sets every existing row to 'Material'.
								if (!existsField(command, "tblUser", "UserTheme"))
								{
									// The column default covers users created later; the UPDATE
									// below also overwrites every existing row.
									sql = "ALTER TABLE tblUser ADD UserTheme VARCHAR(255) DEFAULT 'Material';";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									sql = "UPDATE tblUser SET UserTheme = 'Material'";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60016;
								SetVersion(command, currentVersion, "Upgrade to 6.0.16", "Added UserTheme in tblUser");

							}

                            if (currentVersion < 60017)
							{
								// Fill Right columns with 1 
								log.Debug("update to version 6.0.17..");
                                // Step 60017 grants every existing user, with no WHERE clause, the
                                // permission flags added in steps 60011, 60013 and 60014, except
                                // AllAddresses and AddressesWithoutKey, and resets UserTheme to
                                // 'Material'. For example, a user with ModifyNotes 0 and UserTheme
                                // 'Dark' leaves this step with ModifyNotes 1 and UserTheme
                                // 'Material'.
                                sql = @"
UPDATE tblUser 
SET 
DeactivateLicenseUsage = 1,
ModifyNotes = 1,
CreateAddressOrReseller = 1,
Metrics = 1,
ModifyKey = 1,
DeleteKeyAddressReseller = 1,
ModifyLicenseFiles = 1,
AutomatedNotice = 1,
AddressesWithKey = 1,
UserTheme = 'Material';";
                                command.CommandText = sql;
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812

                                // AllowManualProductActivation becomes 1 only for users whose
                                // CreateKeys is non-zero. ifnull treats a NULL CreateKeys as 0, so
                                // those users keep their current value.
                                sql = @"
UPDATE tblUser 
SET AllowManualProductActivation = 1 
WHERE ifnull(CreateKeys, 0) <> 0;";
                                command.CommandText = sql;
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812

                                currentVersion = 60017;
								SetVersion(command, currentVersion, "Upgrade to 6.0.17", "Set defaults for user permissions");

							}
                            if (currentVersion < 60018)
							{
								log.Debug("update to version 6.0.18..");
								// Step 60018 adds PasswordUpdatedDate to tblUser and
								// PasswordExpiryPeriod to tblCompanyInformation, each with its own
								// guard.
								if (!existsField(command, "tblUser", "PasswordUpdatedDate"))
								{
									// DATE, not DATETIME, so only the day is kept; existing users
									// start with NULL.
									sql = "ALTER TABLE tblUser ADD PasswordUpdatedDate DATE;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblCompanyInformation", "PasswordExpiryPeriod"))
								{
									sql = "ALTER TABLE tblCompanyInformation ADD PasswordExpiryPeriod integer DEFAULT 45;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									// Writes 45 into every existing company row; rows inserted
									// later get 45 from the column default.
									sql = "UPDATE tblCompanyInformation SET PasswordExpiryPeriod = 45";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60018;
								SetVersion(command, currentVersion, "Upgrade to 6.0.18", "Added tblUser::PasswordUpdatedDate and tblCompanyInformation::PasswordExpiryPeriod ");

							}
							if (currentVersion < 60019)
							{
								log.Debug("update to version 6.0.19..");
								// Step 60019 applies the server-filled timestamp scheme of step
								// 60004 to fourteen tables, including the three already handled
								// there. Created gets the insert time as default and Modified is
								// updated by the server. These MODIFY statements have no guards,
								// because redefining a column with the same definition runs again
								// without error.
								command.CommandText = "ALTER TABLE tblWASRequest MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();
								command.CommandText = "ALTER TABLE tblWASRequest MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();

                                command.CommandText = "ALTER TABLE tblWASActivation MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();
								command.CommandText = "ALTER TABLE tblWASActivation MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();

                                command.CommandText = "ALTER TABLE tblAnswer MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();
								command.CommandText = "ALTER TABLE tblAnswer MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();

                                command.CommandText = "ALTER TABLE tblCustomerInfo MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();
								command.CommandText = "ALTER TABLE tblCustomerInfo MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();

                                command.CommandText = "ALTER TABLE tblInstcode MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();
								command.CommandText = "ALTER TABLE tblInstcode MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();

                                command.CommandText = "ALTER TABLE tblToAcknowledge MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();
								command.CommandText = "ALTER TABLE tblToAcknowledge MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
								command.ExecuteNonQuery();

								// tblLicVal, tblLicValueSet and tblLVSActivation were already
								// given this definition in step 60004; repeating it leaves them in
								// the same state.
								command.CommandText = "ALTER TABLE tblLicVal MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblLicVal MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblLicValueSet MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblLicValueSet MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblLVSActivation MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblLVSActivation MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								// tblNotice.Created was NOT NULL in the base schema. This MODIFY
								// omits NOT NULL, so afterwards the column is nullable, takes the
								// insert time when omitted, and inserts may leave it out.
								command.CommandText = "ALTER TABLE tblNotice MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblNotice MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

                                command.CommandText = "ALTER TABLE tblSecuritySettings MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblSecuritySettings MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								// tblMData, tblMDataHead and tblMDataSection have a Created column
								// but no Modified column, so only Created is redefined for them.
								command.CommandText = "ALTER TABLE tblMData MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblMDataHead MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblMDataSection MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
										
								currentVersion = 60019;
								// Recorded only if every MODIFY above succeeded; a failure in any
								// of them throws before this call.
								SetVersion(command, currentVersion, "Upgrade to 6.0.19", "Fill Created and Modified by MySql");
							}                            
						
							// Step 60020 adds the structures for activation slots. These are
							// RollbackScript on tblToAcknowledge, Hosttype and NextCheckLicence on
							// tblWASRequest, the tables tblWASActivationSlot and
							// tblWASRequestActivationLink, and foreign keys between them. Every
							// part has its own existence check, so rerunning the step skips
							// whatever is already present.
							if (currentVersion < 60020)
							{
								// Deltas to new Cleverbridge Api 
								log.Debug("update to version 6.0.20..");
									
								// RollbackScript in tblToAcknowledge 
								if (!existsField(command, "tblToAcknowledge", "RollbackScript"))
								{
									// TEXT allows values up to 64 KB; the column is nullable and
									// has no default.
									command.CommandText = "ALTER TABLE tblToAcknowledge ADD RollbackScript TEXT;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								// Hosttype in tblWASRequest
								if (!existsField(command, "tblWASRequest", "Hosttype"))
								{
									// Hosttype is a nullable integer on requests; vRequest and
									// vRequestex select it from step 60022 on.
									command.CommandText = "ALTER TABLE tblWASRequest ADD Hosttype INTEGER;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								// NextCheckLicence in tblWASRequest
								if (!existsField(command, "tblWASRequest", "NextCheckLicence"))
								{
									// Added as a nullable DATETIME; the backfill below fills it
									// from tblHistory.
									command.CommandText = "ALTER TABLE tblWASRequest ADD NextCheckLicence DATETIME;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									//Fill it
									command.CommandText = @"
UPDATE tblWASRequest r
INNER JOIN tblHistory h on h.idxWASRequest = r.idWASRequest
SET r.NextCheckLicence = h.NextCheckLicence
WHERE ifnull(h.NextCheckLicence, '1900-01-01') > '1900-01-02'";
#pragma warning disable 812
									// Copies NextCheckLicence from each request's tblHistory row
									// into the new column. ifnull turns a NULL date into a value
									// below the threshold, so tblHistory rows without a date, or
									// with a date not after the threshold, leave the request's
									// column NULL. Requests without any tblHistory row are not
									// reached by the inner join.
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
                    // tblWASActivationSlot rows point to an activation and to up to four requests
                    // (for install codes, last activation, last reactivation and last
                    // deactivation), and hold counters, a host name and type, and an Active flag.
                    // Created and Modified are filled by the server as in step 60019.
                    if(!existsTable(command,"tblWASActivationSlot")){
             		    command.CommandText = @"
CREATE TABLE tblWASActivationSlot (
    idWASActivationSlot INTEGER NOT NULL AUTO_INCREMENT,
    idxWASActivation INTEGER,
    idxRequestForInstcodes INTEGER,
    idxRequestOfLastActivation INTEGER,
    idxRequestOfLastReactivation INTEGER,
    idxRequestOfLastDeactivation INTEGER,
    Hostname VARCHAR(255),
    Hosttype INTEGER,
    ReactRecogType VARCHAR(50),
    NoOfActivations INTEGER,
    NoOfReactivations INTEGER,
    Active TINYINT(1),
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    CreatedBy VARCHAR(40),
    Modified DATETIME ON UPDATE CURRENT_TIMESTAMP,
    ModifiedBy VARCHAR(40),
    CONSTRAINT PK_tblWASActivationSlot PRIMARY KEY (idWASActivationSlot)
);";
     		    // Runs only inside the existsTable check, because CREATE TABLE on an existing
     		    // table would throw and roll back the upgrade.
     		    command.ExecuteNonQuery();
                    }

                    // tblWASRequestActivationLink connects a request to an activation and,
                    // optionally, to a slot. The views rebuilt in step 60022 read requests and
                    // activations through it.
                    if(!existsTable(command,"tblWASRequestActivationLink")){
                    command.CommandText = @"
CREATE TABLE tblWASRequestActivationLink (
    idWASRequestActivationLink INTEGER NOT NULL AUTO_INCREMENT,
    idxWASRequest INTEGER,
    idxWASActivation INTEGER,
    idxWASActivationSlot INTEGER,
    CONSTRAINT PK_tblWASRequestActivationLink PRIMARY KEY (idWASRequestActivationLink)
);";
             		    command.ExecuteNonQuery();

                    }

                    // Foreign keys are checked by constraint name, so the name given to
                    // existsConstraint must equal the one in the ALTER statement; otherwise a
                    // rerun would attempt the ALTER again.
                    if(!existsConstraint(command, "tblWASActivation_tblWASActivationSlot")){
                        command.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASActivation_tblWASActivationSlot 
    FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

                    // Four constraints tie the request pointers of a slot to tblWASRequest. The
                    // columns are nullable, so a slot may leave any of them empty without
                    // violating the keys.
                    if(!existsConstraint(command, "tblWASRequest_tblWASActivationSlotForInstcodes")){
                        command.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotForInstcodes 
    FOREIGN KEY (idxRequestForInstcodes) REFERENCES tblWASRequest (idWASRequest);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

                     if(!existsConstraint(command, "tblWASRequest_tblWASActivationSlotLastActivation")){
                        command.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotLastActivation 
    FOREIGN KEY (idxRequestOfLastActivation) REFERENCES tblWASRequest (idWASRequest);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

                     if(!existsConstraint(command, "tblWASRequest_tblWASActivationSlotLastReactivation")){
                        command.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotLastReactivation 
    FOREIGN KEY (idxRequestOfLastReactivation) REFERENCES tblWASRequest (idWASRequest);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }
                     if(!existsConstraint(command, "tblWASRequest_tblWASActivationSlotLastDeactivation")){
                        command.CommandText = @"
ALTER TABLE tblWASActivationSlot ADD CONSTRAINT tblWASRequest_tblWASActivationSlotLastDeactivation 
    FOREIGN KEY (idxRequestOfLastDeactivation) REFERENCES tblWASRequest (idWASRequest);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

                     // The link table gets three constraints: to the request, to the activation
                     // and to the slot. The slot table must already exist, which the existsTable
                     // block above ensures.
                     if(!existsConstraint(command, "tblWASRequest_tblWASRequestActivationLink")){
                        command.CommandText = @"
ALTER TABLE tblWASRequestActivationLink ADD CONSTRAINT tblWASRequest_tblWASRequestActivationLink 
    FOREIGN KEY (idxWASRequest) REFERENCES tblWASRequest (idWASRequest);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

                     if(!existsConstraint(command, "tblWASActivation_tblWASRequestActivationLink")){
                        command.CommandText = @"
ALTER TABLE tblWASRequestActivationLink ADD CONSTRAINT tblWASActivation_tblWASRequestActivationLink 
    FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

                     if(!existsConstraint(command, "tblWASActivationSlot_tblWASRequestActivationLink")){
                        command.CommandText = @"
ALTER TABLE tblWASRequestActivationLink ADD CONSTRAINT tblWASActivationSlot_tblWASRequestActivationLink 
    FOREIGN KEY (idxWASActivationSlot) REFERENCES tblWASActivationSlot (idWASActivationSlot);";
#pragma warning disable 812
             		    command.ExecuteNonQuery();
#pragma warning restore 812
                    }

		
								// The number is recorded even when every part already existed, so
								// later calls skip this block entirely.
								currentVersion = 60020;
								SetVersion(command, currentVersion, "Upgrade to 6.0.20", "No Logic with WASActivationSlot");
						
							}

                            // Step 60021 adds tblWASActivation.InternalTag and replaces NULL with
                            // 0 in IsLocked, IsReactivation, IsAbused, Downloaded and Uploaded.
                            // The updates are unconditional but change only NULL rows, so
                            // repeating them has no further effect.
                            if (currentVersion < 60021)
							{
								log.Debug("update to version 6.0.21..");
                                
								if (!existsField(command, "tblWASActivation", "InternalTag"))
								{
									// InternalTag is a nullable integer without default, so
									// existing activations get NULL.
									command.CommandText = "ALTER TABLE tblWASActivation ADD InternalTag INTEGER;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
                                // After this, a test such as IsLocked = 0 also matches rows that
                                // held NULL before. NULL compares as neither true nor false and
                                // would otherwise drop out of both IsLocked = 0 and IsLocked = 1.
                                command.CommandText = "UPDATE tblWASActivation SET IsLocked = 0 where IsLocked IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblWASRequest SET IsReactivation = 0 where IsReactivation IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblWASActivation SET IsAbused = 0 where IsAbused IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblWASRequest SET Downloaded = 0 where Downloaded IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblWASRequest SET Uploaded = 0 where Uploaded IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
								currentVersion = 60021;
								SetVersion(command, currentVersion, "Upgrade to 6.0.21", "Prepare all WASActivations to have its slots added");
						
							}

                            if (currentVersion < 60022)
							{
								log.Debug("update to version 6.0.22..");
								// Step 60022 redefines the three request and activation views so
								// they join through tblWASRequestActivationLink instead of
								// tblHistory. They select R.Hosttype and R.NextCheckLicence, which
								// exist only after step 60020, so this step has to stay after that
								// one. CREATE OR REPLACE lets the statements run again over
								// existing views.
								sql = @"
 CREATE OR REPLACE VIEW vActivation
 AS
     SELECT A.idWASActivation,
            A.Projectname,
            A.ModuleID,
            A.Keytype,
            A.Entrykey,
            A.IsLocked,
            A.Tries,
            A.MaxTries,
            A.CheckLicenceDays,
            A.ExternalGroup,
            A.ExternalID,
            A.Created,
            A.CreatedBy,
            A.Notice,
            A.IsAbused,
            A.ExpiresAt,
            A.ExpiresAfterDays,
            A.LicenceInfo,
            A.MaxVersion,
            A.Modified,
            A.ModifiedBy,
            Max(R.idWASRequest)                       AS idWASRequest,
            Max(R.RequestTime)                        AS RequestTime,
            Max(R.Result)                             AS Result,
            Max(R.Ticket)                             AS Ticket,
            Max(R.Created)                            AS RequestCreated,
            Max(R.CreatedBy)                          AS RequestCreatedBy,
            Max(R.Modified)                           AS RequestModified,
            Max(R.ModifiedBy)                         AS RequestModifiedBy,
            Max(R.Domain)                             AS Domain,
            Max(R.Username)                           AS Username,
            Max(R.OS)                                 AS OS,
            Max(R.LVSName)                            AS LVSNameRequest,
            Max(R.Code)                               AS Code,
            Max(R.Downloadmode)                       AS Downloadmode,
            Max(R.Additional)                         AS Additional,
            Max(R.SystemID)                           AS SystemID,
            Max(R.UsedInstcodeType)                   AS UsedInstcodeType,
            Max(R.Reseller)                           AS Reseller,
            Max(R.Customername)                       AS Customername,
            Max(R.eMail)                              AS eMail,
            Max(R.AppVersion)                         AS AppVersion,
            Max(R.NextCheckLicence)                   AS NextCheckLicence,
            Max(CI.CompanyName)                       AS CompanyName,
            Max(CI.eMail)                             AS eMailCustomer,
            Max(CI.idCustomerInfo)                    AS idCustomerInfo,
            Max(CI.Country)                           AS Country,
            Max(CI.LastName)                          AS LastNameCustomer,
            Max(CIR.CompanyName)                      AS CompanyNameReseller,
            Max(CIR.eMail)                            AS eMailReseller,
            Max(CIR.idCustomerInfo)                   AS idCustomerInfoReseller,
            Max(CIR.LastName)                         AS LastNameReseller
    FROM   tblWASActivation A
            LEFT JOIN tblWASRequestActivationLink L
                ON A.idWASActivation = L.idxWASActivation
            LEFT JOIN tblWASRequest R
                ON L.idxWASRequest = R.idWASRequest
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    GROUP  BY A.idWasActivation,
            A.Entrykey,
            A.Keytype,
            A.ModuleId,
            A.Projectname,
            A.IsLocked,
            A.Tries,
            A.Maxtries,
            A.Created,
            A.Modified,
            A.CreatedBy,
            A.ModifiedBy,
            A.Checklicencedays,
            A.Notice,
            A.ExternalGroup,
            A.ExternalId,
            A.IsAbused,
            A.ExpiresAt,
            A.ExpiresAfterDays,
            A.LicenceInfo,
            A.MaxVersion;    

CREATE OR REPLACE VIEW vRequest
AS
    SELECT R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
			R.Hosttype,
            R.Created,
            R.CallerType,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller                   AS TheReseller,
            R.AppVersion,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            R.NextCheckLicence,
			A.Notice,
			A.idWASActivation,
			A.KeyType,
			A.Tries,
			A.MaxTries,
			A.IsLocked,
			CI.CompanyName,
			CI.eMail           AS eMailCustomer,
			CI.idCustomerInfo,
			CI.Country,
			CI.LastName        AS LastNameCustomer,
			CIR.CompanyName    AS CompanyNameReseller,
			CIR.eMail          AS eMailReseller,
			CIR.idCustomerInfo AS idCustomerInfoReseller,
			CIR.LastName       AS LastNameReseller
    FROM tblWASRequest R
    JOIN tblWASRequestActivationLink L           ON R.idWASRequest = L.idxWASRequest
    JOIN tblWASActivation A                      ON L.idxWASActivation = A.idWASActivation
    LEFT JOIN tblCustomerInfoWASActivation CIA   ON A.idWASActivation = CIA.idxWASActivation
    LEFT JOIN vCustomer CI                       ON CI.idCustomerInfo = CIA.idxCustomerInfo
    LEFT JOIN vReseller CIR                      ON CIR.idCustomerInfo = CIA.idxCustomerInfo;

CREATE OR REPLACE VIEW vRequestex
AS
     SELECT R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
			R.Hosttype,
            R.Created,
            R.CallerType,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller                   AS TheReseller,
            R.AppVersion,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            R.NextCheckLicence,
            Max(A.Notice)                AS Notice,
            Max(A.idWASActivation)       AS idWASActivation,
            Max(A.KeyType)               AS KeyType,
            Max(A.Tries)                 AS Tries,
            Max(A.MaxTries)              AS MaxTries,
            Max(A.IsLocked)              AS IsLocked,
            Max(CI.CompanyName)          AS CompanyName,
            Max(CI.eMail)                AS eMailCustomer,
            Max(CI.idCustomerInfo)       AS idCustomerInfo,
            Max(CI.Country)              AS Country,
            Max(CI.LastName)             AS LastNameCustomer,
            Max(CIR.CompanyName)         AS CompanyNameReseller,
            Max(CIR.eMail)               AS eMailReseller,
            Max(CIR.idCustomerInfo)      AS idCustomerInfoReseller,
            Max(CIR.LastName)            AS LastNameReseller
    FROM   tblWASRequest R
            LEFT JOIN tblWASRequestActivationLink L
                ON R.idWASRequest = L.idxWASRequest
            LEFT JOIN tblWASActivation A
                ON L.idxWASActivation = A.idWASActivation
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    WHERE  Ifnull(R.RequestType, 0) NOT IN ( 11, 12 )
    GROUP  BY R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
			R.Hosttype,
            R.Created,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller,
            R.AppVersion,
            R.CallerType,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            R.NextCheckLicence
    UNION
    SELECT  R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
			R.Hosttype,
            R.Created,
            R.CallerType,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller                   AS TheReseller,
            R.AppVersion,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy,
            R.NextCheckLicence,
            Max(A.Notice)                AS Notice,
            Max(A.idWASActivation)       AS idWASActivation,
            Max(A.KeyType)               AS KeyType,
            Max(A.Tries)                 AS Tries,
            Max(A.MaxTries)              AS MaxTries,
            Max(A.IsLocked)              AS IsLocked,
            NULL                         AS CompanyName,
            NULL                         AS eMailCustomer,
            0                            AS idCustomerInfo,
            NULL                         AS Country,
            NULL                         AS LastNameCustomer,
            NULL                         AS CompanyNameReseller,
            NULL                         AS eMailReseller,
            0                            AS idCustomerInfoReseller,
            NULL                         AS LastNameReseller
    FROM   tblWASRequest R
            INNER JOIN tblWASActivation A
                    ON R.Projectname = A.Projectname
                    AND R.TheKey = A.Entrykey
            LEFT JOIN tblCustomerInfoWASActivation CIA
                ON A.idWASActivation = CIA.idxWASActivation
            LEFT JOIN vCustomer CI
                ON CI.idCustomerInfo = CIA.idxCustomerInfo
            LEFT JOIN vReseller CIR
                ON CIR.idCustomerInfo = CIA.idxCustomerInfo
    WHERE  Ifnull(R.RequestType, 0) IN ( 11, 12 )
    GROUP  BY R.idWASRequest,
            R.Projectname,
            R.LicenceID,
            R.eMail,
            R.TheKey,
            R.FileVersion,
            R.FileDate,
            R.LPVersion,
            R.OEMName,
            R.RunNo,
            R.IPAddress,
            R.Hostname,
			R.Hosttype,
            R.Created,
            R.IsReactivation,
            R.Customername,
            R.ModuleID,
            R.RequestTime,
            R.Requesttype,
            R.Result,
            R.Reseller,
            R.AppVersion,
            R.CallerType,
            R.Ticket,
            R.CreatedBy,
            R.Modified,
            R.ModifiedBy,
            R.Domain,
            R.Username,
            R.OS,
            R.LVSName,
            R.Code,
            R.Downloadmode,
            R.Additional,
            R.SystemID,
            R.UsedInstcodeType,
            R.Deactivated,
            R.DeactivatedBy;";
                                // vActivation now returns RequestTime as the raw Max value instead
                                // of a formatted string, and no longer has the tblHistory columns.
                                // vRequest is no longer grouped: with inner joins, a request
                                // without a link row is absent, and a request linked to two
                                // activations appears twice. vRequestex keeps unlinked requests
                                // through LEFT JOINs, and its second select still matches type 11
                                // and 12 requests by project and key. MySqlScript runs the three
                                // statements in order.
                                new MySqlScript(connection, sql).Execute();

								// Recorded only after all three views were created; a failure in
								// any of them throws before this line.
								currentVersion = 60022;
								SetVersion(command, currentVersion, "Upgrade to 6.0.22", "Alter views");
							}

                            
                            if (currentVersion < 60023)
							{
								// SecretAccessKey, TwoFactorAuth in tblUser
								log.Debug("update to version 6.0.23..");
								// Step 60023 adds SecretAccessKey and RecoveryCodes to tblUser as
								// nullable VARCHAR(1000) columns, and a TwoFactorAuth flag with
								// default 0 to tblCompanyInformation. Step 60025 later replaces a
								// NULL TwoFactorAuth with 0.
								if (!existsField(command, "tblUser", "SecretAccessKey"))
								{
									sql = "ALTER TABLE tblUser ADD SecretAccessKey VARCHAR(1000);";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
                                if (!existsField(command, "tblUser", "RecoveryCodes"))
								{
									sql = "ALTER TABLE tblUser ADD RecoveryCodes VARCHAR(1000);";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblCompanyInformation", "TwoFactorAuth"))
								{
									sql = "ALTER TABLE tblCompanyInformation ADD TwoFactorAuth boolean NULL DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60023;
								SetVersion(command, currentVersion, "Upgrade to 6.0.23", "Added tblUser::SecretAccessKey and TwoFactorAuth");

							}

                            if(currentVersion < 60024){
                                log.Debug("update to version 6.0.24..");
								// Step 60024 extends tblProject with a long list of per-project
								// settings and then adds four tables. The whole column block is
								// guarded only by the presence of CheckActivationKeys, the first
								// column it adds, so the other columns are assumed to exist
								// whenever that one does.
								if(!existsField(command, "tblProject", "CheckActivationKeys")){
									// tblProject
									command.CommandText = "ALTER TABLE tblProject ADD CheckActivationKeys TINYINT(1) DEFAULT 1;";
									// Each ALTER adds one column with its own default. MySQL
									// writes that default into every existing project row as the
									// column is added.
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD NoOfAllowedKeyOccur INTEGER DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD CheckEntries TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD EntryRequired TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD ActivationKeyRequired TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD NoOfAllowedEntryOccur INTEGER DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD AllowReactivation TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD StoreKey TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD IgnoreLocalInstCodes TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD CheckLicenceDays INTEGER DEFAULT -1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD MinIdenticalInstcodes INTEGER DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD ProjectPassword VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD CheckInits TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD InitSystemIDRequired TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD NoOfAllowedInitOccur INTEGER DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD CustomerInfoMapping INTEGER DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD MultipleLVS TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD NumberOfKeysToDisplay INTEGER DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD LvsDefaultName VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD LvsOverwriteServerChanges TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									// TicketValidMinutes defaults to 1440, which is 24 × 60, one
									// day in minutes.
									command.CommandText = "ALTER TABLE tblProject ADD TicketValidMinutes INTEGER DEFAULT 1440;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD NoOfErrsToActivateAbuse INTEGER DEFAULT 15;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD SerialType INTEGER;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD SerialLength INTEGER DEFAULT 10;";
									command.ExecuteNonQuery();
									// SerialLength 10, delimiter '-' and SerialDelimEvery 0 are
									// set both as column defaults and by the UPDATE below.
									command.CommandText = "ALTER TABLE tblProject ADD SerialDelimChar VARCHAR(50) DEFAULT '-';";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD SerialDelimEvery INTEGER DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD DefaultLicenceInfo VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD ExpiresAfterDay INTEGER DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD DefaultMaxVersion VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD WindowsProject TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD MACProject TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD InstCodeTypes VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD CheckInstCodeTypes VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD NewWebActivationForModule INTEGER DEFAULT 2;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD AcceptCallWithoutValidTicket TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD ALGCallAllowedFrom VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD SimpleDeactivateMatching TINYINT(1) DEFAULT 0;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD UseHostnameMatching TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD ModsThatAreSerials VARCHAR(255);";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD Active TINYINT(1) DEFAULT 1;";
									command.ExecuteNonQuery();
									// Created and Modified on tblProject follow the same
									// server-filled scheme as the other tables.
									command.CommandText = "ALTER TABLE tblProject ADD Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
									command.ExecuteNonQuery();
									command.CommandText = "ALTER TABLE tblProject ADD Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
									command.ExecuteNonQuery();
									// Writes the defaults explicitly into every existing project
									// row. Columns left out of this list, such as SerialType,
									// ProjectPassword, the text lists and
									// NewWebActivationForModule, keep the value the ALTER gave
									// them: NULL, or the column default.
									command.CommandText = @"
UPDATE tblProject
SET CheckActivationKeys = 1,
    NoOfAllowedKeyOccur = 1,
    CheckEntries = 1,
    EntryRequired = 0,
    ActivationKeyRequired = 0,
    NoOfAllowedEntryOccur = 1,
    AllowReactivation = 1,
    StoreKey = 1,
    IgnoreLocalInstCodes = 0,
    CheckLicenceDays = -1,
    MinIdenticalInstcodes = 0,
    CheckInits = 1,
    InitSystemIDRequired = 0,
    NoOfAllowedInitOccur = 1,
    CustomerInfoMapping = 1,
    MultipleLVS = 1,
    NumberOfKeysToDisplay = 1,
    LvsOverwriteServerChanges = 0,
    TicketValidMinutes = 1440,
    NoOfErrsToActivateAbuse = 15,
    SerialLength = 10,
    SerialDelimChar = '-',
    SerialDelimEvery = 0,
    ExpiresAfterDay = 0,
    WindowsProject = 1,
    MACProject = 0,
    AcceptCallWithoutValidTicket = 0,
    SimpleDeactivateMatching = 0,
    UseHostnameMatching = 1,
    Active = 1;";
									command.ExecuteNonQuery();

								}
								// Each of the four new tables is created only when it is missing,
								// and before any constraint that refers to it.
								if (!existsTable(command, "tblPLicence"))
								{
                                // tblPLicence holds per-project license-file settings and is
                                // linked to tblProject through idxProject. ReadKey and WriteKey
                                // are LONGTEXT, and the flag columns are TINYINT(1) with explicit
                                // defaults. Created and Modified are filled by the server.
                                command.CommandText = @"
CREATE TABLE tblPLicence (
    idPLicence INTEGER NOT NULL AUTO_INCREMENT,
    idxProject INTEGER,
    CopyProtection INTEGER DEFAULT 0,
    ProjectName VARCHAR(255),
    SecurityLevel INTEGER DEFAULT 1,
    NameLicenceFile VARCHAR(255),
    NextLicFileKey INTEGER,
    CustomerName VARCHAR(255),
    TagValue VARCHAR(255),
    WebServiceURL VARCHAR(255),
    AppVersion VARCHAR(255),
    MainModuleID VARCHAR(50),
    ShowWAStartPage TINYINT(1) DEFAULT 1,
    ShowWAProgressPage TINYINT(1) DEFAULT 1,
    ShowWAResultPage TINYINT(1) DEFAULT 1,
    AllowChangeWASURL TINYINT(1) DEFAULT 1,
    AllowSetVal TINYINT(1) DEFAULT 1,
    DefaultDiffPct INTEGER,
    Manufacturers VARCHAR(255),
    ProjectSecureKey VARCHAR(255),
    ReadKey LONGTEXT,
    WriteKey LONGTEXT,
    TamperDetection TINYINT(1) DEFAULT 0,
    TamperDetectionMode INTEGER DEFAULT 0,
    TamperDetectionDays INTEGER,
    TamperDetectionGraceTimes INTEGER,
    LicenceVerification INTEGER,
    EndVerification VARCHAR(50),
    ConcurrentUserLevel INTEGER DEFAULT 0,
    CheckInterval INTEGER,
    DiffPct INTEGER,
    Reseller VARCHAR(255),
    AllowApplySerialKey TINYINT(1) DEFAULT 1,
    UseAlwaysAllModulesForCPSwOn TINYINT(1) DEFAULT 0,
    WebRequestTimeoutInSec INTEGER,
    AnonymizedMetrics TINYINT(1) DEFAULT 1,
    SignalState INTEGER,
    SystemSignals VARCHAR(255),
    BackupInterval INTEGER,
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    Modified DATETIME  ON UPDATE CURRENT_TIMESTAMP,
    CONSTRAINT PK_tblPLicence PRIMARY KEY (idPLicence)
);";
									command.ExecuteNonQuery();
								}

								if (!existsTable(command, "tblPModule"))
								{
								// tblPModule holds the module rows of one tblPLicence through
								// idxPLicence, with defaults such as LoadAsDefault 1,
								// AllowDeactivate 1 and Demoversion 0.
								command.CommandText = @"
CREATE TABLE tblPModule (
    idPModule INTEGER NOT NULL AUTO_INCREMENT,
    idxPLicence INTEGER,
    ModuleID VARCHAR(50),
    ModuleName VARCHAR(255),
    ModuleType INTEGER,
    Value VARCHAR(255),
    Days INTEGER,
    ValidUntilDay VARCHAR(255),
    LoadAsDefault TINYINT(1) DEFAULT 1,
    WebActivation INTEGER,
    TagValueModule VARCHAR(255),
    IsSerial SMALLINT DEFAULT 1,
    ActivationStateAfterCPon INTEGER,
    EasyGoWorkflow INTEGER,
    AllowDeactivate TINYINT(1) DEFAULT 1,
    AbsoluteLics SMALLINT DEFAULT 0,
    AbsoluteDays SMALLINT DEFAULT 0,
    Demoversion TINYINT(1) DEFAULT 0,
    ForceOnlineCheck SMALLINT DEFAULT 0,
    ModuleVerification INTEGER,
    EndModuleVerification VARCHAR(255),
    SubGraceDays INTEGER,
    LocalReuse SMALLINT,
    CopyProtectionSwitchOnKey VARCHAR(255),
    CopyProtectionSwitchOffKey VARCHAR(255),
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    Modified DATETIME  ON UPDATE CURRENT_TIMESTAMP,
    CONSTRAINT PK_tblPModule PRIMARY KEY (idPModule)
);";
									command.ExecuteNonQuery();
								}

								if (!existsTable(command, "tblPConfig"))
								{
								// tblPConfig holds name/value pairs per tblPLicence, with LONGTEXT
								// values and IsSystem/IsVisible flags defaulting to 0 and 1.
								command.CommandText = @"
CREATE TABLE tblPConfig (
    idPConfig INTEGER NOT NULL AUTO_INCREMENT,
    idxPLicence INTEGER,
    Configname VARCHAR(255),
    Configvalue LONGTEXT,
    IsSystem TINYINT(1) DEFAULT 0,
    IsVisible TINYINT(1) DEFAULT 1,
    ConfigTag INTEGER,
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    Modified DATETIME  ON UPDATE CURRENT_TIMESTAMP,
    CONSTRAINT PK_tblPConfig PRIMARY KEY (idPConfig)
);";
									command.ExecuteNonQuery();
								}

								if (!existsTable(command, "tblPKeyGenConf"))
								{
								// tblPKeyGenConf links to tblProject. Its primary key column is
								// named idKeyGenConf, not idPKeyGenConf, and queries against it
								// have to use that name. KeyWithAbsValue and KeyWithAbsDays
								// default to -1.
								command.CommandText = @"
CREATE TABLE tblPKeyGenConf (
    idKeyGenConf INTEGER NOT NULL AUTO_INCREMENT,
    idxProject INTEGER,
    ModuleID VARCHAR(50),
    KeyForModuleID TINYINT(1) DEFAULT 0,
    KeyWithValue INTEGER,
    KeyWithDemo SMALLINT,
    KeyWithWebActivation SMALLINT,
    KeyWithDays INTEGER,
    KeyWithAbsValue SMALLINT DEFAULT -1,
    KeyWithAbsDays SMALLINT DEFAULT -1,
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    Modified DATETIME  ON UPDATE CURRENT_TIMESTAMP,
    CONSTRAINT PK_tblPKeyGenConf PRIMARY KEY (idKeyGenConf)
);";
									command.ExecuteNonQuery();
								}

								// Now create constraints
								if (!existsConstraint(command, "tblProject_tblPLicence"))
								{
									// Once this constraint exists, tblPLicence.idxProject must be
									// NULL or the id of an existing tblProject row.
									command.CommandText = @"
ALTER TABLE tblPLicence ADD CONSTRAINT tblProject_tblPLicence 
    FOREIGN KEY (idxProject) REFERENCES tblProject (idProject);";
									command.ExecuteNonQuery();
								}

								if (!existsConstraint(command, "tblPLicence_tblPModule"))
								{
									// tblPModule and tblPConfig both depend on tblPLicence through
									// these keys. Deleting a tblPLicence row that still has
									// modules or config rows is rejected by the server.
									command.CommandText = @"
ALTER TABLE tblPModule ADD CONSTRAINT tblPLicence_tblPModule 
    FOREIGN KEY (idxPLicence) REFERENCES tblPLicence (idPLicence);";
									command.ExecuteNonQuery();
								}

								if (!existsConstraint(command, "tblPLicence_tblPConfig"))
								{
									command.CommandText = @"
ALTER TABLE tblPConfig ADD CONSTRAINT tblPLicence_tblPConfig 
    FOREIGN KEY (idxPLicence) REFERENCES tblPLicence (idPLicence);";
									command.ExecuteNonQuery();
								}

								if (!existsConstraint(command, "tblProject_tblPKeyGenConf"))
								{
									// tblPKeyGenConf refers to tblProject here; step 60031 gives
									// it a second key, to tblPLicence.
									command.CommandText = @"
ALTER TABLE tblPKeyGenConf ADD CONSTRAINT tblProject_tblPKeyGenConf 
    FOREIGN KEY (idxProject) REFERENCES tblProject (idProject);";
									command.ExecuteNonQuery();
								}

								// The description is split over two lines only for readability; it
								// is passed as one string.
								currentVersion = 60024;
								SetVersion(command, currentVersion, "Upgrade to 6.0.24",
									"Table tblProject enhanced, tblPLicence, tblPModule, tblPConfig and tblPKeyGenConf added");

							}
							if (currentVersion < 60025)
							{
								// Step 60025 adds AgreementDate, ChangeVal and LogoImg. It then
								// replaces NULL with 0 in boolean flags across
								// tblUserNotification, tblUser, tblAccessList,
								// tblCompanyInformation and tblShopArticle, and applies
								// server-filled timestamps to five more tables. Only the column
								// adds are guarded; the updates and MODIFY statements produce no
								// further change when repeated.
								log.Debug("update to version 6.0.25..");
								// tblUser::AgreementDate, tblUserNotification::ChangeVal, tblCompanyInformation::LogoImg
								if (!existsField(command, "tblUser", "AgreementDate"))
								{
									// AgreementDate is nullable, so every existing user starts
									// without a recorded agreement.
									command.CommandText = "ALTER TABLE tblUser ADD AgreementDate DATETIME;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblUserNotification", "ChangeVal"))
								{
									// ChangeVal gets DEFAULT 0; the update below also turns any
									// NULL that remains into 0.
									command.CommandText = "ALTER TABLE tblUserNotification ADD ChangeVal INTEGER DEFAULT 0;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								if (!existsField(command, "tblCompanyInformation", "LogoImg"))
								{
									// LogoImg is a LONGBLOB. The code after the transaction copies
									// a logo file from disk into it for the first company row
									// whose LogoImg is still NULL.
									command.CommandText = "ALTER TABLE tblCompanyInformation ADD LogoImg LONGBLOB;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
                                // Fill Null --> 0
                                command.CommandText = "UPDATE tblUserNotification SET ChangeVal = 0 where ChangeVal IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                // The tblUser updates cover both the flags of the base schema and
                                // the permission flags added in steps 60010 to 60014. After them,
                                // code that reads these columns as booleans finds 0 instead of
                                // NULL.
                                command.CommandText = "UPDATE tblUser SET IsAdministrator = 0 where IsAdministrator IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET ViewAndModify = 0 where ViewAndModify IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET Tools = 0 where Tools IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET IsActive = 0 where IsActive IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET ChangePassword = 0 where ChangePassword IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET CreateKeys = 0 where CreateKeys IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET Reports = 0 where Reports IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET AllProjects = 0 where AllProjects IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET ShowModulename = 0 where ShowModulename IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET AllowManualProductActivation = 0 where AllowManualProductActivation IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET DeactivateLicenseUsage = 0 where DeactivateLicenseUsage IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET ModifyNotes = 0 where ModifyNotes IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET CreateAddressOrReseller = 0 where CreateAddressOrReseller IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET Metrics = 0 where Metrics IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET ModifyKey = 0 where ModifyKey IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET DeleteKeyAddressReseller = 0 where DeleteKeyAddressReseller IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET ModifyLicenseFiles = 0 where ModifyLicenseFiles IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET AutomatedNotice = 0 where AutomatedNotice IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET AllAddresses = 0 where AllAddresses IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET AddressesWithKey = 0 where AddressesWithKey IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblUser SET AddressesWithoutKey = 0 where AddressesWithoutKey IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                // The isBlacklist and Internal flags of tblAccessList get the same
                                // NULL-to-0 treatment.
                                command.CommandText = "UPDATE tblAccessList SET isBlacklist = 0 where isBlacklist IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812
                                command.CommandText = "UPDATE tblAccessList SET Internal = 0 where Internal IS NULL;";
#pragma warning disable 812
                                command.ExecuteNonQuery();
#pragma warning restore 812

                                // Fill Created und Modified by MySql
								command.CommandText = "ALTER TABLE tblAccessList MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								// Same server-filled Created/Modified scheme as step 60019, here
								// for tblAccessList, tblAccessListItem, tblCompanyInformation,
								// tblCustomerInfoReferenceId and tblUserNotification.
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblAccessList MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblAccessListItem MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblAccessListItem MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblCompanyInformation MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblCompanyInformation MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblCustomerInfoReferenceId MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblCustomerInfoReferenceId MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "ALTER TABLE tblUserNotification MODIFY Created DATETIME DEFAULT CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "ALTER TABLE tblUserNotification MODIFY Modified DATETIME ON UPDATE CURRENT_TIMESTAMP;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812

								command.CommandText = "UPDATE tblCompanyInformation SET GTCAccepted = 0 where GTCAccepted IS NULL;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
                                // TwoFactorAuth exists from step 60023 on, so this update needs no
                                // guard.
                                command.CommandText = "UPDATE tblCompanyInformation SET TwoFactorAuth = 0 where TwoFactorAuth IS NULL;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
                                // NetworkLicense in tblShopArticle and, below, Rejected in
                                // tblUserNotification are normalized the same way.
                                command.CommandText = "UPDATE tblShopArticle SET NetworkLicense = 0 where NetworkLicense IS NULL;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								command.CommandText = "UPDATE tblUserNotification SET Rejected = 0 where Rejected IS NULL;";
#pragma warning disable 812
								command.ExecuteNonQuery();
#pragma warning restore 812
								
								currentVersion = 60025;
								SetVersion(command, currentVersion, "Upgrade to 6.0.25", "Added tblUser::AgreementDate, tblUserNotification::ChangeVal, tblCompanyInformation::LogoImg");

							}
							if (currentVersion < 60026)
							{
								log.Debug("update to version 6.0.26..");
								// Set Timezone only at hosting
								if(ASConfiguration.IsHosting){
									// Step 60026 changes data only when ASConfiguration.IsHosting
									// is true; otherwise it only records the version. In that case
									// every company row not already 'UTC' becomes 'UTC', including
									// NULL.
									command.CommandText = "UPDATE tblCompanyInformation SET Timezone = 'UTC' WHERE Ifnull(Timezone, '') <> 'UTC';";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									// Users are changed only when ifnull maps their Timezone to an
									// empty string, that is when it is NULL or ''. A user with any
									// other value keeps it.
									command.CommandText = "UPDATE tblUser SET Timezone = 'UTC' WHERE ifnull(Timezone,'') = '';";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812

								}
								currentVersion = 60026;
								SetVersion(command, currentVersion, "Upgrade to 6.0.26", "Set Timezone at Hosting");

							}
							if (currentVersion < 60027)
							{
								// Step 60027 only logs and does not raise currentVersion. No
								// version row for 60027 is written, and the next check still sees
								// the previous level, so step 60028 runs.
								log.Debug("update to version 6.0.27 removed..");
							}

							if (currentVersion < 60028)
							{
								log.Debug("update to version 6.0.28..");
								// tblUser::MSADisplayDate
								if (!existsField(command, "tblUser", "MSADisplayDate"))
								{
									// Step 60028 adds a nullable MSADisplayDate timestamp to
									// tblUser, so existing users start without one.
									command.CommandText = "ALTER TABLE tblUser ADD MSADisplayDate DATETIME;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60028;
								SetVersion(command, currentVersion, "Upgrade to 6.0.28", "Add MSADisplayDate in tblUser");

							}
							if (currentVersion < 60029)
							{
								// Step 60029 creates tblASLPM and adds FileContent columns to
								// tblPKeyGenConf and tblPLicence. Both tables come from step
								// 60024, which therefore has to run first.
								log.Debug("update to version 6.0.29..");
								// tblASLPM
								if (!existsTable(command, "tblASLPM"))
								{
									// tblASLPM rows hold an ID, a Serial and a ModData string of
									// up to 4000 characters, with server-filled Created and
									// Modified.
									command.CommandText = @"
CREATE TABLE tblASLPM (
    idASLPM INTEGER NOT NULL AUTO_INCREMENT,
    ID VARCHAR(50),
    Serial VARCHAR(50),
    ModData VARCHAR(4000),
    Created DATETIME DEFAULT CURRENT_TIMESTAMP,
    Modified DATETIME  ON UPDATE CURRENT_TIMESTAMP,
    CONSTRAINT PK_tblASLPM PRIMARY KEY (idASLPM)
);";
									command.ExecuteNonQuery();
								}
								// tblPKeyGenConf
								if (!existsField(command, "tblPKeyGenConf", "FileContent"))
								{
									// FileContent is a LONGBLOB holding binary file data of up to
									// 4 GB; existing rows start with NULL.
									command.CommandText = "ALTER TABLE tblPKeyGenConf ADD FileContent LONGBLOB;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								// tblPLicence
								if (!existsField(command, "tblPLicence", "FileContent"))
								{
									command.CommandText = "ALTER TABLE tblPLicence ADD FileContent LONGBLOB;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60029;
								SetVersion(command, currentVersion, "Upgrade to 6.0.29",
									"New table tblASLPM, Field FileContent in tblPKeyGenConf and tblPLicence");

							}
							if (currentVersion < 60030)
							{
								log.Debug("update to version 6.0.30..");
								// fix tblCompanyInformation if nec.
								command.CommandText = @"
INSERT INTO tblCompanyInformation(Timezone, PasswordExpiryPeriod)
SELECT 'UTC', 45 FROM DUAL
WHERE NOT EXISTS(SELECT * FROM tblCompanyInformation);";
#pragma warning disable 812
								// Inserts one tblCompanyInformation row with Timezone 'UTC' and
								// PasswordExpiryPeriod 45 only when the table is empty. Otherwise
								// the NOT EXISTS filter on the one-row DUAL source yields no row,
								// and existing company data is left alone.
								command.ExecuteNonQuery();
#pragma warning restore 812


								currentVersion = 60030;
								SetVersion(command, currentVersion, "Upgrade to 6.0.30", "Fix tblCompanyInformation if nec.");
							}
							if (currentVersion < 60031)
							{
								log.Debug("update to version 6.0.31..");
								//  tblPLicence.IsMain
								if (!existsField(command, "tblPLicence", "IsMain"))
								{
									// Step 60031 adds IsMain to tblPLicence and sets it to 1 on
									// every existing row. It also ties tblPKeyGenConf to
									// tblPLicence through a new idxPLicence column.
									command.CommandText = "ALTER TABLE tblPLicence ADD IsMain TINYINT(1) DEFAULT 1;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
                                    command.CommandText = "UPDATE tblPLicence SET IsMain = 1;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								// tblKeyGenConf.idxPLicence
								if (!existsField(command, "tblPKeyGenConf", "idxPLicence"))
								{
									// idxPLicence is added as a plain nullable int and filled
									// before its foreign key is created.
									command.CommandText = "ALTER TABLE tblPKeyGenConf ADD idxPLicence int;";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
                                    // Each tblPKeyGenConf row gets the id of the tblPLicence row
                                    // of its own project through a correlated subquery. A project
                                    // without a tblPLicence row yields NULL. A project with more
                                    // than one makes the scalar subquery fail, which aborts and
                                    // rolls back the upgrade.
                                    command.CommandText = "UPDATE tblPKeyGenConf SET idxPLicence = (SELECT idPLicence FROM tblPLicence WHERE idxProject = tblPKeyGenConf.idxProject);";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
// Now create constraints
command.CommandText = @"
ALTER TABLE tblPKeyGenConf ADD CONSTRAINT tblPKeyGenConf_tblPLicence 
    FOREIGN KEY (idxPLicence) REFERENCES tblPLicence (idPLicence);";
									// The foreign key is added after the backfill. It allows NULL,
									// so rows whose project had no tblPLicence do not block the
									// constraint.
									command.ExecuteNonQuery();
								}
								currentVersion = 60031;
								SetVersion(command, currentVersion, "Upgrade to 6.0.31", 
                                "Adding IsMain in tblPLicence and reference idxPLicence in tblPKeyGenConf.");
							}
							if (currentVersion < 60032)
							{
								log.Debug("update to version 6.0.32..");
                                // Step 60032: MODIFY changes only the default, so users created
                                // afterwards get -1 while existing rows keep their current
                                // TransactionPeriodInMonths.
                                command.CommandText = @"ALTER TABLE tblUser MODIFY TransactionPeriodInMonths int DEFAULT -1;";
#pragma warning disable 812
				             	command.ExecuteNonQuery();
#pragma warning restore 812
								currentVersion = 60032;
								SetVersion(command, currentVersion, "Upgrade to 6.0.32", 
                                "Adding Default -1 to tblUser.TransactionPeriodInMonths.");
							}
							if (currentVersion < 60033)
							{
								log.Debug("update to version 6.0.33..");
                                // tblUser::Dashboard
                                // Analytics will be removed , but keep for migration
                                if (!existsField(command, "tblUser", "Dashboard"))
								{
									// Step 60033 adds the Dashboard flag and copies each user's
									// Metrics value into it, with NULL Metrics becoming 0. For
									// example, a user with Metrics 1 starts with Dashboard 1.
									sql = "ALTER TABLE tblUser ADD Dashboard boolean DEFAULT 0;";
									command.CommandText = sql;
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
									command.CommandText = "UPDATE tblUser set Dashboard = ifNull(Metrics, 0);";
#pragma warning disable 812
									command.ExecuteNonQuery();
#pragma warning restore 812
								}
								currentVersion = 60033;
								SetVersion(command, currentVersion, "Upgrade to 6.0.33", 
                                "Adding Field Dashboard to tblUser.");
							}
							if (currentVersion < 60034)
							{
								log.Debug("update to version 6.0.34..");
                                // Changings in tblProject
                                if (!existsField(command, "tblProject", "Projectdesc"))
								{
                                    // Step 60034 renames two tblProject columns: Projectname
                                    // becomes Projectdesc (varchar 255), then ProjectId takes the
                                    // freed name Projectname (varchar 50). The order matters,
                                    // because the second rename would collide with the existing
                                    // Projectname if it ran first. The guard on Projectdesc skips
                                    // both renames once the first has happened.
                                    command.CommandText = "alter table tblProject change Projectname Projectdesc varchar(255);";
									command.ExecuteNonQuery();
									command.CommandText = "alter table tblProject change ProjectId Projectname varchar(50);";
									command.ExecuteNonQuery();
                                }
								currentVersion = 60034;
								SetVersion(command, currentVersion, "Upgrade to 6.0.34", 
                                "Changing Fieldnames in tblProject.");
							}

							// Exact equality with the last step's number. A database already above
							// 60034 skips every step and logs nothing here, and a newly added step
							// needs this value raised to match.
							if (currentVersion == 60034)
								log.Debug("database is up to date");

							// Reached only when every step and every SetVersion call above
							// completed without an exception.
							myTrans.Commit();
						}
					}
					catch(Exception e)
					{
						// Rollback discards the transaction's uncommitted work. The exception is
						// logged and not rethrown; failure is reported only through the return
						// value.
						myTrans.Rollback();
						_retFunc = false;
						log.Error("DatabaseUpdater.CheckDatabase causes an exception and was rolled back: ", e);
					}
				}
			}
			catch (Exception e) {
				// Reached when opening the connection, starting the transaction or rolling back
				// throws; the result is the same false return, without rethrowing.
				_retFunc = false;
				log.Error("DatabaseUpdater.CheckDatabase causes an exception: ", e);
			}
            // Do a rebuild of WASActivationSlots
            if(_retFunc)
            {
                // Runs only after a committed upgrade. SlotUpdater receives the connection string,
                // and processSlotUpdate(true) returns a count that goes to the debug log. This
                // call is outside both try blocks, so an exception thrown here propagates to the
                // caller.
                SlotUpdater s = new SlotUpdater(connectionstring);
                int n = s.processSlotUpdate(true);
                log.Debug(string.Format("SlotUpdater has processed {0} Activations", n));
            }
            if (_retFunc)
            {
                // Selects company rows that have a Logo path but no stored LogoImg. Only the first
                // row returned is processed in this call.
                List<SelvaLix.Domain.Entities.CompanyInformation> _info = CompanyInformationService.getByQuery(connectionstring,
                    "SELECT * FROM tblCompanyInformation WHERE LogoImg IS NULL AND Logo IS NOT NULL;");
                // The null and Count checks cover a missing or empty result; with two qualifying
                // rows, only the first is handled.
                if (_info != null && _info.Count > 0)
                {
                   // Logo is used as a file path on the machine running this code. If no file
                   // exists there, nothing is stored and nothing is logged.
                   string logofile = _info[0].Logo;
                   
                    if (System.IO.File.Exists(logofile))
                    {
                        // storeLogo receives the connection string, the path and the company row.
                        // Its boolean result only chooses between the debug and the error message
                        // and does not change the return value.
                        if (CompanyInformationService.storeLogo(connectionstring,
                                logofile, _info[0]))
                        {
                            log.Debug(string.Format("Logo-File {0} successfully stored in the database", logofile));
                        }
                        else
                        {
                            log.Error(string.Format("Logo-File {0} could not be stored stored in the database", logofile));
                        }
                    }
                
                
                }
            }
			// True means the schema transaction committed; the outcome of the slot rebuild and the
			// logo copy does not change it.
			return _retFunc;
			
		}
	}
}
