/*
 * Declares small data holders for per-module status and for online check results, with ModData set
 * up for data contract serialization.
 */
using System;
using System.Security.Cryptography;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace SelvaLix.Impl
{
    [DataContractAttribute]
    public class ModData
    {
        [DataMemberAttribute]
        internal string Name;
        [DataMemberAttribute]
        internal int Status;
        [DataMemberAttribute]
        internal string Instcode;
        [DataMemberAttribute]
        internal DateTime LastChecked;
        /// <summary>
        /// Without a DataMember attribute, Serial is left out when ModData is serialized through
        /// its data contract.
        /// </summary>
        internal string Serial;
    }

    public class LastOnlineResult
    {
        public string ID { get; set; }
        public string Serial { get; set; }

        public int OnlineResult { get; set; }
    }
}
