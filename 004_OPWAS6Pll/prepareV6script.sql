-- prepareV6script.sql: run by OPWAS6Upg (step 2) on the tables it has copied from an ActivationServer 5 ("WAS")
-- database on MS SQL Server to MySql. The copy gives each table its columns and primary key only. This script adds
-- what DatabaseUpdater's base schema (versions 10000 to 10002) gives these tables: auto-increments, booleans (bit on
-- MS SQL) with their defaults, indexes, foreign keys, the views vCustomer and vReseller, and the version 10002; and
-- what SlotUpdater (step 3) reads and writes, as versions 6.0.20 and 6.0.21 add it: tblWASActivation.InternalTag,
-- tblWASRequest.Hosttype and NextCheckLicence, tblWASActivationSlot and tblWASRequestActivationLink.
-- ActivationServer 6 (DatabaseUpdater.CheckDatabase) goes on from version 10002.

-- auto-increments, booleans and defaults
ALTER TABLE tblAccessList MODIFY idAccessList int NOT NULL AUTO_INCREMENT, MODIFY isBlacklist boolean NULL DEFAULT 0, MODIFY Internal boolean NULL DEFAULT 0;
ALTER TABLE tblAccessListItem MODIFY idAccessListItem int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblAnswer MODIFY idAnswer int NOT NULL AUTO_INCREMENT, MODIFY IsAcknowledged boolean NULL DEFAULT 0;
ALTER TABLE tblBlacklist MODIFY idBlacklist int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblCompanyInformation MODIFY idCompanyInformation int NOT NULL AUTO_INCREMENT, MODIFY GTCAccepted boolean NULL DEFAULT 0;
ALTER TABLE tblCustomerInfo MODIFY idCustomerInfo int NOT NULL AUTO_INCREMENT, MODIFY Newsletter1 boolean NULL DEFAULT 0,
    MODIFY Newsletter2 boolean NULL DEFAULT 0, MODIFY Newsletter3 boolean NULL DEFAULT 0, MODIFY Newsletter4 boolean NULL DEFAULT 0;
ALTER TABLE tblCustomerInfoReferenceId MODIFY idCustomerInfoReferenceId int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblCustomerInfoWASActivation MODIFY idCustomerInfoWASActivation int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblFieldMapping MODIFY idFieldMapping int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblHistory MODIFY idHistory int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblInstcode MODIFY idInstcode int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblLicVal MODIFY idLicVal int NOT NULL AUTO_INCREMENT, MODIFY isVisible boolean NULL DEFAULT 0, MODIFY isSystem boolean NULL DEFAULT 0;
ALTER TABLE tblLicValue MODIFY idLicValue int NOT NULL AUTO_INCREMENT, MODIFY isVisible boolean NULL DEFAULT 0, MODIFY isSystem boolean NULL DEFAULT 0;
ALTER TABLE tblLicValueGroup MODIFY idLicValueGroup int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblLicValuePart MODIFY idLicValuePart int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblLicValueSet MODIFY idLicValueSet int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblLVSActivation MODIFY idLVSActivation int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblLVSActivationSlot MODIFY idLVSActivationSlot int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblLVSCtrl MODIFY idLVSCtrl int NOT NULL AUTO_INCREMENT, MODIFY isVisible boolean NULL DEFAULT 0,
    MODIFY isInternal boolean NULL DEFAULT 0, MODIFY isReadOnly boolean NULL DEFAULT 0;
ALTER TABLE tblMData MODIFY idMData int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblMDataHead MODIFY idMDataHead int NOT NULL AUTO_INCREMENT, MODIFY Anonymized boolean NULL DEFAULT 0;
ALTER TABLE tblMDataSection MODIFY idMDataSection int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblNotice MODIFY idNotice int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblProject MODIFY idProject int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblProjectUser MODIFY idProjectUser int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblSecuritySettings MODIFY idSecuritySettings int NOT NULL AUTO_INCREMENT, MODIFY HttpsOnly boolean NULL DEFAULT 0;
ALTER TABLE tblShop MODIFY idShop int NOT NULL AUTO_INCREMENT, MODIFY Active boolean NOT NULL DEFAULT 0;
ALTER TABLE tblShopArticle MODIFY idShopArticle int NOT NULL AUTO_INCREMENT, MODIFY NetworkLicense boolean NULL DEFAULT 0;
ALTER TABLE tblToAcknowledge MODIFY idToAcknowledge int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblUser MODIFY idUser int NOT NULL AUTO_INCREMENT, MODIFY IsAdministrator boolean NULL DEFAULT 0,
    MODIFY ViewAndModify boolean NULL DEFAULT 0, MODIFY Tools boolean NULL DEFAULT 0, MODIFY IsActive boolean NULL DEFAULT 0,
    MODIFY ChangePassword boolean NULL DEFAULT 0, MODIFY CreateKeys boolean NULL DEFAULT 0, MODIFY Reports boolean NULL DEFAULT 0,
    MODIFY AllProjects boolean NULL DEFAULT 0, MODIFY ShowModulename boolean NULL DEFAULT 0;
ALTER TABLE tblUserAccessList MODIFY idUserAccessList int NOT NULL AUTO_INCREMENT;
ALTER TABLE tblUserNotification MODIFY idUserNotification int NOT NULL AUTO_INCREMENT, MODIFY Rejected boolean NULL DEFAULT 0;
ALTER TABLE tblVersion MODIFY idVersion int NOT NULL AUTO_INCREMENT, MODIFY inserted datetime NULL DEFAULT CURRENT_TIMESTAMP;
ALTER TABLE tblWASActivation MODIFY idWASActivation int NOT NULL AUTO_INCREMENT, MODIFY IsLocked boolean NULL DEFAULT 0,
    MODIFY IsAbused int NULL DEFAULT 0;
ALTER TABLE tblWASRequest MODIFY idWASRequest int NOT NULL AUTO_INCREMENT, MODIFY IsReactivation boolean NULL DEFAULT 0,
    MODIFY Downloaded boolean NULL DEFAULT 0, MODIFY Uploaded boolean NULL DEFAULT 0;

-- indexes
CREATE INDEX IDX_tblAnswer1 ON tblAnswer (idxWASRequest ASC);
CREATE INDEX IDX_tblBlacklist1 ON tblBlacklist (Projectname ASC);
CREATE INDEX IDX_tblHistory1 ON tblHistory (idxWASRequest ASC);
CREATE INDEX IDX_tblHistory2 ON tblHistory (idxWASActivation ASC);
CREATE INDEX IDX_tblInstcode1 ON tblInstcode (idxWASRequest ASC);
CREATE INDEX tblMData_Occurred ON tblMData (Occurred ASC);
CREATE INDEX IDX_tblToAcknowledge1 ON tblToAcknowledge (idxWASRequest ASC);
CREATE UNIQUE INDEX IDX_Username ON tblUser (Username ASC);
CREATE UNIQUE INDEX IDX_tblEntry2 ON tblWASActivation (idWASActivation ASC);
CREATE INDEX IDX_tblWASActivationKey ON tblWASActivation (Projectname ASC, ModuleID ASC, Entrykey ASC);
CREATE UNIQUE INDEX IDX_tblActivation1 ON tblWASRequest (idWASRequest ASC);

-- foreign keys
ALTER TABLE tblAccessListItem ADD CONSTRAINT FK_tblAccessListItem_tblAccessList FOREIGN KEY (idxAccessList) REFERENCES tblAccessList (idAccessList);
ALTER TABLE tblAnswer ADD CONSTRAINT FK_tblAnswer_tblWASRequest FOREIGN KEY (idxWASRequest) REFERENCES tblWASRequest (idWASRequest);
ALTER TABLE tblCustomerInfoReferenceId ADD CONSTRAINT FK_tblCustomerInfoReferenceId_tblCustomerInfo FOREIGN KEY (idxCustomerInfo) REFERENCES tblCustomerInfo (idCustomerInfo);
ALTER TABLE tblCustomerInfoWASActivation ADD CONSTRAINT FK_tblCustomerInfoWASActivation_tblCustomerInfo FOREIGN KEY (idxCustomerInfo) REFERENCES tblCustomerInfo (idCustomerInfo);
ALTER TABLE tblCustomerInfoWASActivation ADD CONSTRAINT FK_tblCustomerInfoWASActivation_tblWASActivation FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);
ALTER TABLE tblFieldMapping ADD CONSTRAINT FK_tblFieldMapping_tblShop FOREIGN KEY (idxShop) REFERENCES tblShop (idShop);
ALTER TABLE tblHistory ADD CONSTRAINT FK_tblHistory_tblWASRequest FOREIGN KEY (idxWASRequest) REFERENCES tblWASRequest (idWASRequest);
ALTER TABLE tblHistory ADD CONSTRAINT FK_tblHistory_tblWASActivation FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);
ALTER TABLE tblInstcode ADD CONSTRAINT FK_tblInstcode_tblWASRequest FOREIGN KEY (idxWASRequest) REFERENCES tblWASRequest (idWASRequest);
ALTER TABLE tblLicVal ADD CONSTRAINT FK_tblLicVal_tblLicValueSet FOREIGN KEY (idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);
ALTER TABLE tblLicValue ADD CONSTRAINT FK_tblLicValue_tblLicValuePart FOREIGN KEY (idxLicValuePart) REFERENCES tblLicValuePart (idLicValuePart);
ALTER TABLE tblLicValueGroup ADD CONSTRAINT FK_tblLicValueGroup_tblLicValueSet FOREIGN KEY (idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);
ALTER TABLE tblLicValuePart ADD CONSTRAINT FK_tblLicValuePart_tblLicValueGroup FOREIGN KEY (idxLicValueGroup) REFERENCES tblLicValueGroup (idLicValueGroup);
ALTER TABLE tblLVSActivation ADD CONSTRAINT FK_tblLVSActivation_tblLicValueSet FOREIGN KEY (idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);
ALTER TABLE tblLVSActivation ADD CONSTRAINT FK_tblLVSActivation_tblWASActivation FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);
ALTER TABLE tblLVSActivationSlot ADD CONSTRAINT FK_tblLVSActivationSlot_tblHistory FOREIGN KEY (idxHistory) REFERENCES tblHistory (idHistory);
ALTER TABLE tblLVSActivationSlot ADD CONSTRAINT FK_tblLVSActivationSlot_tblLicValueSet FOREIGN KEY (idxLicValueSet) REFERENCES tblLicValueSet (idLicValueSet);
ALTER TABLE tblMData ADD CONSTRAINT FK_tblMData_tblMDataHead FOREIGN KEY (idxMDataHead) REFERENCES tblMDataHead (idMDataHead);
ALTER TABLE tblMData ADD CONSTRAINT FK_tblMData_tblMDataSection FOREIGN KEY (idxMDataSection) REFERENCES tblMDataSection (idMDataSection);
ALTER TABLE tblMDataHead ADD CONSTRAINT FK_tblMDataHead_tblWASActivation FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);
ALTER TABLE tblNotice ADD CONSTRAINT FK_tblNotice_tblWASActivation FOREIGN KEY (idxWASActivation) REFERENCES tblWASActivation (idWASActivation);
ALTER TABLE tblProjectUser ADD CONSTRAINT FK_tblProjectUser_tblProject FOREIGN KEY (idxProject) REFERENCES tblProject (idProject);
ALTER TABLE tblProjectUser ADD CONSTRAINT FK_tblProjectUser_tblUser FOREIGN KEY (idxUser) REFERENCES tblUser (idUser);
ALTER TABLE tblShopArticle ADD CONSTRAINT FK_tblShopArticle_tblProject FOREIGN KEY (idxProject) REFERENCES tblProject (idProject);
ALTER TABLE tblShopArticle ADD CONSTRAINT FK_tblShopArticle_tblShop FOREIGN KEY (idxShop) REFERENCES tblShop (idShop);
ALTER TABLE tblToAcknowledge ADD CONSTRAINT FK_tblToAcknowledge_tblWASRequest FOREIGN KEY (idxWASRequest) REFERENCES tblWASRequest (idWASRequest);
ALTER TABLE tblUserAccessList ADD CONSTRAINT FK_tblUserAccessList_tblAccessList FOREIGN KEY (idxAccessList) REFERENCES tblAccessList (idAccessList);
ALTER TABLE tblUserAccessList ADD CONSTRAINT FK_tblUserAccessList_tblUser FOREIGN KEY (idxUser) REFERENCES tblUser (idUser);

-- views (the others are replaced by version 6.0.22, which uses these two)
CREATE VIEW vCustomer AS SELECT * FROM tblCustomerInfo WHERE Ifnull(AddressType, 1) = 1;
CREATE VIEW vReseller AS SELECT * FROM tblCustomerInfo WHERE Ifnull(AddressType, 1) = 2;

-- what SlotUpdater reads and writes (versions 6.0.20 and 6.0.21)
ALTER TABLE tblWASActivation ADD InternalTag INTEGER;
ALTER TABLE tblWASRequest ADD Hosttype INTEGER, ADD NextCheckLicence DATETIME;
UPDATE tblWASRequest r
INNER JOIN tblHistory h on h.idxWASRequest = r.idWASRequest
SET r.NextCheckLicence = h.NextCheckLicence
WHERE ifnull(h.NextCheckLicence, '1900-01-01') > '1900-01-02';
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
);
CREATE TABLE tblWASRequestActivationLink (
    idWASRequestActivationLink INTEGER NOT NULL AUTO_INCREMENT,
    idxWASRequest INTEGER,
    idxWASActivation INTEGER,
    idxWASActivationSlot INTEGER,
    CONSTRAINT PK_tblWASRequestActivationLink PRIMARY KEY (idWASRequestActivationLink)
);

-- the version of an ActivationServer 5 database
INSERT INTO tblVersion (VersionNo, Ver, VersionDesc, inserted) VALUES (10002, 'Upgrade to 1.0.2', 'ActivationServer 5 database copied by OPWAS6Upg', NOW());
