/*
 * Rebuilds per-activation slots and request-to-activation links from the request history in the
 * MySQL tables. processSlotUpdate sets NULL flag columns to 0, then pulls activations in batches
 * of LIMIT_ACTIVATION and hands each one to processActivationForSlotUpdate, repeating until a
 * batch comes back short. For one activation, that method locks the row by setting InternalTag to
 * -11 and deletes older slots and links when InternalTag shows an earlier preparation. It then
 * walks the unlinked history twice to build slots and links in memory, saves them in one
 * transaction and clears the lock. InternalTag is the shared state that decides which activations
 * are selected, which can be locked and which count as done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Services;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using log4net;
using CaltaLia.NET;

namespace SelvaLix.Impl
{
    public class SlotUpdater
    {
        /// <summary>
        /// One logger for the declaring type, shared by every instance and by the static helpers
        /// below.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by the constructor; each step below opens its own connection from it and disposes it
        /// at the end of its using block.
        /// </summary>
        private string connstr = "";

        /// <summary>
        /// Batch size: each turn loads at most this many activations, and a batch smaller than this
        /// ends the loop.
        /// </summary>
        public const int LIMIT_ACTIVATION = 50;

        public SlotUpdater(string connectionstring)
        {
            connstr = connectionstring;
        }

        /// <summary>
        /// Slot-Update for all activations
        /// </summary>
        /// <returns></returns>
        public int processSlotUpdate(bool goingLive)
        {
            // Returns the number of activations handed to processActivationForSlotUpdate. It
            // returns 0 when the slot system is already live and goingLive is set, and -1 when an
            // exception escapes this method. Failures inside one activation are logged there and
            // still counted, because that method catches its own exceptions.
            int out_total = 0;

            try
            {
                // slot system already activated (marker in tblVersion)?
                bool checkSlotConfigActivationDone = SWUtilMySql.existsRecord(connstr, "SELECT * FROM tblVersion WHERE versionno = 123");
                // Counts activations across all turns; it feeds the progress log and becomes the
                // return value.
                int ant = 0;

                // The marker and goingLive give four modes. Marker set and goingLive true does
                // nothing. No marker and goingLive true processes pending activations, marks them
                // done and writes the marker. goingLive false without the marker prepares
                // activations but stores the highest history id in InternalTag, so they can be
                // redone. goingLive false with the marker only takes activations that have history
                // but no links, and finishes them with InternalTag 1.
                if (checkSlotConfigActivationDone && goingLive)
                {
                    log.Debug(string.Format("Slot System is already active."));
                }
                else
                {
                    log.Debug(string.Format("SLUP: Starting SlotUpdate..."));

                    // The loop has no turn limit and ends only through the short-batch test below.
                    // It therefore relies on each processed activation dropping out of the
                    // selection query.
                    bool done = false;

                    while (!done)
                    {
                        log.Debug(string.Format("SLUP: Starting the next turn of {0} Activations to process (already done {1} Activations).", LIMIT_ACTIVATION, ant));

                        // Each turn first sets NULL flag columns to 0, so the rows loaded
                        // afterwards carry 0 instead of NULL; IsReactivation, for one, is later
                        // tested as a plain bool. The updates touch only NULL rows, so repeating
                        // them on later turns changes nothing.
                        using (MySqlConnection connection = new MySqlConnection(connstr))
                        {
                            connection.Open();
                            using (MySqlCommand cmd = new MySqlCommand())
                            {
                                cmd.Connection = connection;

                                cmd.CommandText = "UPDATE tblWASActivation SET IsLocked = 0 where IsLocked IS NULL;";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE tblWASRequest SET IsReactivation = 0 where IsReactivation IS NULL;";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE tblWASActivation SET IsAbused = 0 where IsAbused IS NULL;";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE tblWASRequest SET Downloaded = 0 where Downloaded IS NULL;";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "UPDATE tblWASRequest SET Uploaded = 0 where Uploaded IS NULL;";
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Declared outside the using so the batch outlives its loading connection;
                        // each activation then opens its own connection.
                        ASActivationAggregate allact;
                        using (MySqlConnection connection = new MySqlConnection(connstr))
                        {
                            connection.Open();

                            // Get all activations
                            ASActivationService actserv = new ASActivationService(connection);
                            // With the marker present and goingLive false, the query ignores
                            // InternalTag. It takes activations that have tblHistory rows but no
                            // tblWASRequestActivationLink row at all.
                            if (checkSlotConfigActivationDone && !goingLive)
                            {
                                //Debug
                                log.Debug(string.Format("Looking for Activations that have not been prepared (Act with Hist-Entry but without Link-Entries)..."));
                                allact = actserv.LoadByQuery(string.Format(@"

select distinct a.* 
from tblWASActivation a 
inner join tblHistory h on h.idxWASActivation = a.idWASActivation
where a.idWASActivation not in
(
select a.idWASActivation 
from tblWASActivation a 
inner join tblWASRequestActivationLink l on l.idxWASActivation = a.idWASActivation
)
LIMIT {0};",
                                        LIMIT_ACTIVATION
                                ));
                            }
                            else
                            {
                                // An activation is due when InternalTag (NULL read as 0) is 0 or
                                // the lock value -11, or is above 1 but below its newest
                                // idHistory. Example: one prepared with InternalTag 500 is skipped
                                // while its last history id is 500, and is selected again once
                                // history row 512 appears. InternalTag 1, or any negative value
                                // other than -11, is never selected, and the inner join skips
                                // activations without history.
                                allact = actserv.LoadByQuery(string.Format(@"
SELECT a.* 
FROM tblWASActivation  a
INNER JOIN (
SELECT idxWASActivation, max(idHistory) as mxid 
FROM tblHistory 
GROUP BY idxWASActivation) x ON x.idxWASActivation = a.idWASActivation
WHERE ifnull(a.InternalTag, 0) in (0, -11) OR
(ifnull(a.InternalTag, 0) > 1 AND ifnull(a.InternalTag, 0) < x.mxid)
LIMIT {0};",
                                    LIMIT_ACTIVATION
                                ));
                            }
                        }

                        // Only a batch smaller than LIMIT_ACTIVATION ends the loop. Example: 120
                        // pending activations give batches of 50, 50 and 20, and the third sets
                        // done; with exactly 100, a third, empty turn is needed to stop.
                        done = allact.Count < LIMIT_ACTIVATION;

                        // Loop all activations to update them.
                        foreach (ASActivation act in allact)
                        {
                            // The third argument works out to goingLive or marker present, and the
                            // fourth is true only with the marker and goingLive false. Example:
                            // marker set and goingLive false gives (true, true), no marker and
                            // goingLive false gives (false, false), no marker and goingLive true
                            // gives (true, false).
                            processActivationForSlotUpdate(connstr, act, (checkSlotConfigActivationDone && !goingLive) ? true : goingLive, (checkSlotConfigActivationDone && !goingLive));
                            // Incremented whether or not the activation was locked and saved,
                            // since processActivationForSlotUpdate reports no result.
                            ant++;
                        }
                    }


                    log.Debug(string.Format("SLUP: No Activations left to be processed. {0} Activations were provided with slots.", ant));

                    // Only a goingLive run closes the migration. Rows still holding a history id
                    // (InternalTag above 1) were prepared by earlier non-live runs and not
                    // selected again, because their tag already equals their newest history id.
                    if (goingLive)
                    {
                        // last step to go live: set all reminding activations to InternalTag = 1 because they are done.
                        int alldone = SWUtilMySql.execQuery(connstr, @"
UPDATE tblWASActivation
SET InternalTag = 1
WHERE ifnull(InternalTag, 0) > 1");
                        log.Debug(string.Format("SLUP: {0} already prepared Activations are set to done.", alldone));

                        // Setting the Marker for GoingLive
                        if (SWUtilMySql.execQuery(connstr, string.Format(@"
INSERT INTO tblVersion 
(VersionNo, Ver, VersionDesc, inserted) 
VALUES ({0}, '{1}', '{2}', NOW());",
                                                    123, "Marker for SlotUpdate", "GoingLive for Version with ActivationSlots. No further updates possible.")) == 1)
                        {
                            // The marker counts as written only when the insert reports exactly
                            // one row. Its version number 123 is the value the existence check at
                            // the start looks for, so later goingLive runs stop early.
                            log.Debug(string.Format("SLUP: Marker successfully set."));
                        }
                        else
                        {
                            log.Error(string.Format("SLUP: Error setting Marker!"));
                        }
                    }

                    out_total = ant;
                }
            }
            catch (Exception ex)
            {
                log.Error("SLUP: Error processing Slot Updates", ex);
                // -1 separates a failed run from one with nothing to do (0); activations committed
                // before the exception keep their changes.
                out_total = -1;
            }

            return out_total;
        }

        /// <summary>
        /// Slot-Update for one activation 
        /// </summary>
        /// <param name="connstr"></param>
        /// <param name="act"></param>
        public void processActivationForSlotUpdate(string connstr, ASActivation act, bool goingLive, bool ignoreActState)
        {
            // goingLive chooses the InternalTag written on success: 1, or the highest history id
            // seen. ignoreActState drops the state filter from the lock. Every exception is logged
            // and swallowed here, so the caller cannot tell success from failure.
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connstr))
                {
                    connection.Open();

                    //0 lock the activation
                    log.Debug(string.Format("SLUP: Trying to lock Activation {0}...", act.idWASActivation));
                    // The lock counts as taken only when exactly one row is updated to -11. With
                    // ignoreActState false, the row must still be selectable (InternalTag NULL, 0,
                    // -11 or above 1). An activation already finished with 1, or an id that does
                    // not exist, updates no row and is skipped with a warning.
                    if (SWUtilMySql.execQuery(connection, string.Format(@"
UPDATE tblWASActivation
SET InternalTag = -11
WHERE idWASActivation = {0}
{1}", act.idWASActivation, ignoreActState ? "" : "AND ((ifnull(InternalTag, 0) = 0) or (ifnull(InternalTag, 0) = -11) or (ifnull(InternalTag, 0) > 1))")) == 1)
                    {
                        try
                        {

                            // REMOVE EXISTENT ENTRIES
                            if (act.InternalTag > 1)
                            {
                                int cntlink = SWUtilMySql.execQuery(connection, 
                                    string.Format("DELETE FROM tblWASRequestActivationLink where idxWASActivation = {0};", act.idWASActivation));
                                int cntslot = SWUtilMySql.execQuery(connection,
                                    string.Format("DELETE FROM tblWASActivationSlot where idxWASActivation = {0};", act.idWASActivation));
                                    log.Debug(string.Format("SLUP: Removed {1} slots and {2} links from Activation {0}",
                                        act.idWASActivation, cntslot, cntlink));

                            }

                            //1 alle Requests zu dieser Aktivierung finden nehmen... und miteinander damit verlinken.
                            ASHistoryTmpService histserv = new ASHistoryTmpService(connection);
                            // Loads this activation's history rows whose request has no link yet,
                            // together with the request's result, type, host data and reactivation
                            // flag, ordered by idHistory. After the deletes above, this includes
                            // requests the earlier preparation had linked. The idHistory order
                            // makes the earliest qualifying requests the slot owners.
                            var allreq = histserv.LoadByQuery(string.Format(@"
SELECT h.*, r.IsReactivation, r.Result as RResult, r.Requesttype as RRequesttype, r.Hostname as RHostname, r.Hosttype as RHosttype, r.NextCheckLicence as RNextCheckLicence
FROM tblWASRequest r INNER JOIN tblHistory h ON h.idxWASRequest = r.idWASRequest
LEFT JOIN tblWASRequestActivationLink l ON l.idxWASRequest = h.idxWASRequest
WHERE h.idxWASActivation = {0}
AND l.idWASRequestActivationLink IS NULL
ORDER BY h.idHistory", 
                                act.idWASActivation));
                            log.Debug(string.Format("SLUP: Now providing {2} slots and {1} links for WASActivation {0}...",
                                    act.idWASActivation, allreq.Count, act.Tries ?? 0));

                            ASRequestActivationLinkAggregate links = new ASRequestActivationLinkAggregate();
                            ASActivationSlotAggregate slots = new ASActivationSlotAggregate();
                            // Highest idHistory among the loaded rows; it becomes InternalTag on a
                            // non-live success, and stays -1 when no unlinked history exists.
                            int maxhist = -1;
                            // Temporary 1-based slot number; links refer to it as a negative value
                            // until the slots get database ids.
                            int countslots = 1;
                            // First pass: only rows with Active 1 and request result 0 may open
                            // slots, up to act.Tries slots (null counts as 0). Example: Tries 2
                            // and three such rows give slots #1 and #2 to the first two rows,
                            // which are marked Done. The third only logs a warning, stays not
                            // Done, and is handled by the second pass.
                            foreach (ASHistoryTmp ht in allreq)
                            {
                                if (ht.idHistory > maxhist) maxhist = ht.idHistory;
                                // no local history (client has been detected as locally broken) and no error
                                if (ht.Active == 1 && ht.RResult == 0)
                                {
                                    //2a ... falls immernoch zu wenig... neuen Slot für Aktivierung anlegen
                                    if ((act.Tries ?? 0) > slots.Count)
                                    {
                                        // The new slot takes this request as both its instcode
                                        // request and its last-activation request, with one
                                        // activation counted.
                                        ASActivationSlot slot = addSlot(ht);
                                        if (slot != null)
                                        {
                                            // Links point at this temporary number; the save step
                                            // replaces it with the stored id.
                                            slot.idWASActivationSlot = countslots;

                                            // slot abspeichern
                                            slots.Add(slot);
                                            log.Debug(string.Format("SLUP for Activation {0}: From history {3} added slot {1} for Request {2}.",
                                                act.idWASActivation, countslots, slot.idxRequestForInstcodes, ht.idHistory));
                                            // link zu aktivierung anlegen
                                            ASRequestActivationLink l = addLink(ht, countslots);
                                            if (l != null)
                                            {
                                                links.Add(l);
                                            }
                                            countslots++;
                                            // set visited
                                            ht.Done = true;
                                        }
                                    }
                                    //2b ... Anzahl liegt über Aktivierungsanfragen
                                    else
                                    {
                                        log.Warn(string.Format("SLUP for Activation {0}: From the active history {1} a new slot can not be created because there are already all Tries ({2}) provided with slots.",
                                            act.idWASActivation, ht.idHistory, act.Tries ?? 0));
                                    }
                                }
                            }

                            // Errorok-local: now add links from the local errors (Server not reachable) to a 0 slot.
                            List<int> localerrors = new List<int> { 101, 102, 103, 104, 105};
                            // validservers: stuff we think are valid calls from a server like installation.
                            List<int> validservers = new List<int> { 1, 2, 3, 4, 5 };
                            // Second pass: each row the first pass did not take gets exactly one
                            // link, and is then marked Done. Local-error rows with a successful
                            // request link to no slot (0), and so do rows whose request failed.
                            // All other rows are dispatched by request type.
                            foreach (ASHistoryTmp ht in allreq)
                            {
                                if (!ht.Done)
                                {
                                    // ht.Result is the history row's code and RResult the
                                    // request's. A listed local code on a successful request sets
                                    // LocalError, which later rewrites the request's Result inside
                                    // the transaction.
                                    if (localerrors.Contains(ht.Result) && ht.RResult == 0)
                                    {
                                        log.Debug(string.Format("SLUP for Activation {0}: In History {1} has been a local error detected.",
                                            act.idWASActivation, ht.idHistory));
                                        // create link to no slot.
                                        ht.LocalError = true;
                                        links.Add(addLink(ht, 0));

                                    }
                                    else if (ht.RResult != 0)
                                    {
                                        log.Debug(string.Format("SLUP for Activation {0}: In History {1} no slot due to error {2}.",
                                            act.idWASActivation, ht.idHistory, ht.RResult));
                                        // create link to no slot.
                                        links.Add(addLink(ht, 0));
                                    }
                                    else
                                    {
                                        // 2 ... Request verarbeiten... an ein Slot hängen.
                                        switch (ht.RRequesttype)
                                        {
                                            // activation request types
                                            case 1:
                                            case 2:
                                            case 4:
                                            case 21:
                                            case 31:
                                            case 41:
                                            case 51:
                                                // Activation-type requests. A reactivation never
                                                // opens a slot: it joins the slot with the same
                                                // hostname, else slot #1 (slots[0]); with no slots
                                                // at all it links to no slot.
                                                if (ht.IsReactivation)
                                                {
                                                    //2a ...prüfe ob h Reaktivierung... und suche dann nach einem Hostnamen zu finden, den es bereits gibt... und linke hier mit dran
                                                    // WENN es einen Slot mit dem Hostnamen gibt...
                                                    ASActivationSlot slot = findSlotByHostname(slots, ht.RHostname);

                                                    // ODER wenn es garkeine Slots gibt, nehme den frist besten und link ihn...
                                                    if (slot == null)
                                                    {
                                                        if (slots.Count > 0)
                                                        {
                                                            slot = slots[0];
                                                        }
                                                    }
                                                    if (slot != null)
                                                    {
                                                        //Debug
                                                        log.Debug(string.Format("SLUP for Activation {0}: In History {1} a reactivation has been detected. using slot with #{2} to link.",
                                                            act.idWASActivation, ht.idHistory, slot.idWASActivationSlot));
                                                        //ende Debug
                                                        links.Add(addLink(ht, slot.idWASActivationSlot));
                                                        //getestet, dass das inkrement auch im die collection funktioniert... bezieht sich alles auf referenz drauf.
                                                        slot.NoOfReactivations += 1;

                                                        //update last request with no?
                                                        if ((slot.idxRequestOfLastReactivation ?? 0) <= 0)
                                                        {
                                                            // Filled here only while still unset (null or at
                                                            // most 0); the instcode check below can still
                                                            // overwrite it.
                                                            slot.idxRequestOfLastReactivation = ht.idxWASRequest;
                                                        }

                                                        //update last request for instcode...
                                                        if (!((slot.idxRequestForInstcodes ?? 0) >= ht.idxWASRequest))
                                                        {
                                                            // The instcode request only moves forward to a
                                                            // larger request id, and the last-reactivation
                                                            // request moves with it. Example: a slot at instcode
                                                            // request 40 and a reactivation from request 45 set
                                                            // both to 45. A later row with request 38 changes
                                                            // neither, unless the last-reactivation request was
                                                            // still unset.
                                                            slot.idxRequestForInstcodes = ht.idxWASRequest;
                                                            // für den Fall des "activation update without a request." UI-Updates
                                                            slot.idxRequestOfLastReactivation = ht.idxWASRequest;
                                                        }
                                                    }
                                                    //2b ... wenn nichts gefunden, dann hänge zunaechst an das "Default"-Slot... es gibt bestimmt eines
                                                    else
                                                    {
                                                        //Debug
                                                        log.Debug(string.Format("SLUP for Activation {0}: In History {1} a reactivation has been detected, but no slot can be found to link.",
                                                            act.idWASActivation, ht.idHistory));
                                                        //ende Debug
                                                        // create link to no slot.
                                                        links.Add(addLink(ht, 0));
                                                    }
                                                }
                                                //3a ... wenn keine Reaktivierung, soll aber ein Slot angelegt werden... und der Platz wäre noch frei... wenn Slots noch nicht voll
                                                else if ((act.Tries ?? 0) > slots.Count)
                                                {
                                                    // A non-reactivation opens a new slot while fewer
                                                    // than Tries slots exist, as in the first pass but
                                                    // without the Active check.
                                                    ASActivationSlot slot = addSlot(ht);
                                                    slot.idWASActivationSlot = countslots;
                                                    slots.Add(slot);
                                                    //Debug
                                                    log.Debug(string.Format("SLUP for Activation {0}: In History {1} an Activation has been detected. Adding slot #{2} for request {3}.",
                                                        act.idWASActivation, ht.idHistory, countslots, ht.idxWASRequest));
                                                    //ende Debug
                                                    links.Add(addLink(ht, countslots));
                                                    countslots++;
                                                }
                                                //3b.. wenn keine Reaktivierung, soll ein neuer Slot angelegt werden... und garkein Platz mehr frei... dann link einfach auf den ersten oder den host
                                                else
                                                {
                                                    // Slots are full, so the activation is counted
                                                    // against the slot with the same hostname, else slot
                                                    // #1. With Tries 0 no slot exists, and the row links
                                                    // to no slot.
                                                    ASActivationSlot slot = findSlotByHostname(slots, ht.RHostname);
                                                    if (slot == null)
                                                    {
                                                        if (slots.Count > 0)
                                                        {
                                                            slot = slots[0];
                                                        }
                                                    }
                                                    if (slot != null)
                                                    {
                                                        //Debug
                                                        log.Debug(string.Format("SLUP for Activation {0}: In History {1} an Activation has been detected but all slots are already there. Linking to slot#{2}",
                                                            act.idWASActivation, ht.idHistory, slot.idWASActivationSlot));
                                                        //ende Debug
                                                        // und linke hier mit dran
                                                        links.Add(addLink(ht, slot.idWASActivationSlot));
                                                        slot.NoOfActivations += 1;

                                                        //update last request with no?
                                                        if ((slot.idxRequestOfLastActivation ?? 0) <= 0)
                                                        {
                                                            // Same rule as for reactivations, applied to
                                                            // idxRequestOfLastActivation.
                                                            slot.idxRequestOfLastActivation = ht.idxWASRequest;
                                                        }

                                                        //update last request for instcode...
                                                        if (!((slot.idxRequestForInstcodes ?? 0) >= ht.idxWASRequest))
                                                        {
                                                            slot.idxRequestForInstcodes = ht.idxWASRequest;
                                                            // für den Fall des "activation update without a request." UI-Updates
                                                            slot.idxRequestOfLastActivation = ht.idxWASRequest;
                                                        }
                                                    }
                                                    //2b ... wenn nichts gefunden, dann hänge zunaechst an das "Default"-Slot... es gibt bestimmt eines
                                                    else
                                                    {
                                                        //Debug
                                                        log.Debug(string.Format("SLUP for Activation {0}: In History {1} an Activation has been detected but all slots are already there. Linking to no slot.",
                                                            act.idWASActivation, ht.idHistory));
                                                        //ende Debug
                                                        // create link to no slot.
                                                        links.Add(addLink(ht, 0));
                                                    }

                                                }
                                                break;
                                            // deactivation request types
                                            case 5:
                                            // Deactivation types pick the slot the same way
                                            // (hostname, else slot #1, else none). They change no
                                            // counter and only move the deactivation and instcode
                                            // request ids.
                                            case 22:
                                                //2 .. suche Hostname
                                                ASActivationSlot slot2 = findSlotByHostname(slots, ht.RHostname);
                                                // ODER wenn es garkeine Slots gibt, nehme den frist besten und link ihn...
                                                if (slot2 == null)
                                                {
                                                    if (slots.Count > 0)
                                                    {
                                                        slot2 = slots[0];
                                                    }
                                                }

                                                // falls gefunden
                                                if (slot2 != null)
                                                {
                                                    //Debug
                                                    log.Debug(string.Format("SLUP for Activation {0}: In History {1} a Deactivation has been detected. using slot# {2}.",
                                                        act.idWASActivation, ht.idHistory, slot2.idWASActivationSlot));
                                                    //ende Debug
                                                    links.Add(addLink(ht, slot2.idWASActivationSlot));
                                                    //update last request with no?
                                                    if ((slot2.idxRequestOfLastDeactivation ?? 0) <= 0)
                                                    {
                                                        slot2.idxRequestOfLastDeactivation = ht.idxWASRequest;
                                                    }

                                                    //update last request for instcode...
                                                    if (!((slot2.idxRequestForInstcodes ?? 0) >= ht.idxWASRequest))
                                                    {
                                                        slot2.idxRequestForInstcodes = ht.idxWASRequest;
                                                        // für den Fall des "activation update without a request." UI-Updates
                                                        slot2.idxRequestOfLastDeactivation = ht.idxWASRequest;
                                                    }
                                                }
                                                //2b ... wenn nichts gefunden, dann link ohne Slot.
                                                else
                                                {
                                                    //Debug
                                                    log.Debug(string.Format("SLUP for Activation {0}: In History {1} a Deactivation has been detected but no slot can be found. Linking without slot",
                                                        act.idWASActivation, ht.idHistory));
                                                    //ende Debug
                                                    // create link to no slot.
                                                    links.Add(addLink(ht, 0));
                                                }

                                                break;

                                            // Any other request type is linked without a slot.
                                            default:
                                                //Debug
                                                log.Debug(string.Format("SLUP for Activation {0}: In History {1} a default will be used.",
                                                    act.idWASActivation, ht.idHistory));
                                                //ende Debug
                                                // create link to no slot.
                                                links.Add(addLink(ht, 0));
                                                break;

                                        }
                                    }
                                    // set vistited
                                    ht.Done = true;
                                }
                                else
                                {
                                    // Rows given a slot in the first pass land here, so each
                                    // history row yields at most one link.
                                    log.Debug(string.Format("SLUP for Activation {0}: History {1} already processed.",
                                        act.idWASActivation, ht.idHistory));
                                }
                            }


                            // Serialize
                            ASActivationSlotService slotserv = new ASActivationSlotService(connection);
                            ASRequestActivationLinkService linkserv = new ASRequestActivationLinkService(connection);
                            // Slots, links, request result rewrites and the new InternalTag share
                            // this transaction and are committed together or not at all.
                            MySqlTransaction trans = connection.BeginTransaction();
                            try
                            {
                                // Slots
                                log.Debug(string.Format("SLUP for Activation {0}: Now saving {1} slots...",
                                        act.idWASActivation, slots.Count));
                                // curr keeps the temporary number, and the id is reset to 0 before
                                // Save, which sets it. Every link holding -curr then gets that id.
                                // Example: slot #2 saved with id 857 turns links at -2 into 857.
                                foreach (ASActivationSlot s in slots)
                                {
                                    // to match the later links to new ids
                                    int curr = s.idWASActivationSlot;
                                    s.idWASActivationSlot = 0;
                                    if (!slotserv.Save(s, trans)) // id wird hier gesetzt...
                                    {
                                        // Throwing jumps to the catch below, which rolls back
                                        // everything saved so far for this activation.
                                        throw new Exception(string.Format("Saving of ActivationSlot failed"));
                                    }
                                    // Link ids adopten
                                    foreach (ASRequestActivationLink l in links)
                                    {
                                        if (l.idxWASActivationSlot == -curr)
                                        {
                                            l.idxWASActivationSlot = s.idWASActivationSlot;
                                        }
                                    }
                                }
                                // Links
                                log.Debug(string.Format("SLUP for Activation {0}: Now saving {1} links...",
                                        act.idWASActivation, links.Count));
                                // Links still at 0 or below after remapping refer to no saved slot
                                // and are stored with a NULL slot reference.
                                foreach (ASRequestActivationLink l in links)
                                {
                                    // reset link to default
                                    if (l.idxWASActivationSlot <= 0)
                                    {
                                        l.idxWASActivationSlot = null;
                                    }
                                    if (!linkserv.Save(l, trans))
                                    {
                                        throw new Exception(string.Format("Saving of RequestActivationLink failed"));
                                    }
                                }

                                // fix  non existing Requests due to local errors.
                                foreach (ASHistoryTmp ht in allreq)
                                {
                                    // Requests behind a local-error history row get their Result
                                    // overwritten with 3022 in the same transaction.
                                    if (ht.LocalError)
                                    {
                                        log.Debug(string.Format("SLUP for Activation {0}: Now saving local error in Request {1}...",
                                                    act.idWASActivation, ht.idxWASRequest));
                                        SWUtilMySql.execQuery(connection, trans,
                                            string.Format("\r\nUPDATE tblWASRequest SET Result = {1} WHERE idWASRequest = {0}",
                                                ht.idxWASRequest,
                                                3022));
                                    }
                                }

                                // set activation to done
                                SWUtilMySql.execQuery(connection, trans, 
                                    string.Format("\r\nUPDATE tblWASActivation SET InternalTag = {1} WHERE idWASActivation = {0}",
                                                        act.idWASActivation, goingLive ? 1 : maxhist));
                                // Before this commit, InternalTag was set to 1 when going live and
                                // to maxhist otherwise. Once committed it is no longer -11, so the
                                // unlock in finally leaves it alone.
                                trans.Commit();

                                //Debug
                                log.Debug(string.Format("SLUP: Successfully slot-updated WASActivation {0}", act.idWASActivation));
                            }
                            catch (Exception ex)
                            {
                                // The failure is logged and not rethrown, so the caller still
                                // counts this activation; rollback brings InternalTag back to the
                                // lock value -11.
                                log.Error(string.Format("SLUP: Error in Transaction to update WASActivation {0}", act.idWASActivation), ex);
                                if (trans != null)
                                {
                                    trans.Rollback();
                                }
                            }
                        }
                        finally
                        {
                            // 3 unlock Activation:
                            log.Debug(string.Format("SLUP:Unlock Activation {0} to be slot-updated again.", act.idWASActivation));
                            // Matches only InternalTag -11. After a commit the tag holds 1 or
                            // maxhist and stays. After a failure it becomes NULL, which the
                            // selection queries read as 0, so the activation is picked up again.
                            SWUtilMySql.execQuery(connection, string.Format(@"
UPDATE tblWASActivation
SET InternalTag = NULL
WHERE idWASActivation = {0}
AND InternalTag = -11", act.idWASActivation));
                        }
                    }
                    else
                    {
                        log.Warn(string.Format("SLUP for Activation {0} is not in the required state to be slot-updated. Perhaps it has been already done.", act.idWASActivation));
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the transaction, such as opening the connection, the
                // lock or the deletes; they are logged and not passed on.
                log.Error(string.Format("SLUP: Error processing Slot Updates for Activation {0}", act.idWASActivation), ex);
            }
        }

        /// <summary>
        /// Returns the first slot in insertion order whose hostname equals rHostname under string
        /// ==, so the match is case-sensitive and two null hostnames match.
        /// </summary>
        private static ASActivationSlot findSlotByHostname(ASActivationSlotAggregate slots, string rHostname)
        {
            foreach (ASActivationSlot s in slots)
            {
                if (s.Hostname == rHostname)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds an unsaved, active slot from the history row. It takes the request's host data,
        /// uses this request as its instcode and last-activation request, and counts one activation
        /// and no reactivations. The caller sets the temporary number.
        /// </summary>
        private static ASActivationSlot addSlot(ASHistoryTmp ht)
        {
            return new ASActivationSlot()
            {
                Active = true,
                Hostname = ht.RHostname,
                Hosttype = ht.RHosttype,
                idxWASActivation = ht.idxWASActivation,
                idxRequestForInstcodes = ht.idxWASRequest,
                idxRequestOfLastActivation = ht.idxWASRequest,
                NoOfActivations = 1,
                NoOfReactivations = 0
            };

        }

        /// <summary>
        /// Builds an unsaved link from the row's activation and request. slotnumber is stored
        /// negated so it cannot be mistaken for a saved slot id before the save step remaps it; 0
        /// stays 0, meaning no slot.
        /// </summary>
        private static ASRequestActivationLink addLink(ASHistoryTmp ht, int slotnumber)
        {
            ASRequestActivationLink l = new ASRequestActivationLink();
            l.idxWASActivation = ht.idxWASActivation;
            l.idxWASRequest = ht.idxWASRequest;
            l.idxWASActivationSlot = -slotnumber;//hier als negativer Zeiger
            log.Debug(string.Format("SLUP: Link added between Activation {0} and Request {1} for slot# {2}.", ht.idxWASActivation, ht.idxWASRequest, slotnumber));
            return l;
        }

    }
}
