/*
 * Holds filter settings as serializable data: two lists of Filter objects, one inclusive and one
 * exclusive, where each Filter lists log name, levels, categories, ids, sources, users and
 * computers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GalroNix
{
    [Serializable()]
    [DataContract(Namespace = "")]
    public class FilterSettings
    {
        [DataMember]
        public List<Filter> inclusive_filters;

        [DataMember]
        public List<Filter> exclusive_filters;
    }

    [Serializable()]
    [DataContract(Namespace = "")]
    public class Filter
    {
        [DataMember]
        public String logName;

        [DataMember]
        public List<int> levels;

        [DataMember]
        public List<int> categories;

        [DataMember]
        public List<long> ids;

        [DataMember]
        public List<String> sources;

        [DataMember]
        public List<String> users;

        [DataMember]
        public List<String> computers;
    }
}
