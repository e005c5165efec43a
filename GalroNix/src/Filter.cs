/*
 * Describes one event filter as lists of accepted values per event attribute, serialized by
 * DataContract with an empty namespace so the XML elements carry no namespace.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GalroNix
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class Filter
    {
        [DataMember]
        public string logName;
        /// <summary>
        /// Levels and categories are stored as integers and event ids as longs; any list may be
        /// null or empty after deserialization.
        /// </summary>
        [DataMember]
        public List<int> levels;
        [DataMember]
        public List<int> categories;
        [DataMember]
        public List<long> ids;
        [DataMember]
        public List<string> sources;
        [DataMember]
        public List<string> users;
        [DataMember]
        public List<string> computers;

    }
}
