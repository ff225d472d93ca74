namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Return codes of the web service calls (LPAdvResult.Returncode, tblWASRequest.Result).
    /// The numbers are those the older DataWorker uses as literals in the same branches
    /// and those WebFrontendHelper.GetRequestResultString shows a text for.
    /// </summary>
    public enum ASReturnCodes
    {
        Enoerror = 0,                       // no error
        Estringerror = 3006,                // bad input
        Ewastrequesttypenichtbekannt = 3007, // unknown request type
        Erregular = 3008,                   // store error: the request could not be stored
        Enodbrecord = 3009,                 // database error
        Enokeyoccur = 3010,                 // key already used
        Enoprojectname = 3011,              // unknown project
        Ecallnotallowed = 3014,             // security error: the call is not allowed
        Enokeyfound = 3015,                 // key doesn't exist
        Enolockedkey = 3018,                // key is locked
        Enooverduekey = 3019,               // key has expired
        Enoversionkey = 3021,               // version of the key is outdated
        Ekeystatuserror = 3023,             // key state rolled back: the answer was not acknowledged
        Ewasdeactivatefailed = 3030,        // deactivation not possible
        Ederror = 3998,                     // unhandled error
        Ereserved = 3999                    // unknown error
    }
}
