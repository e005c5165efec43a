/*
 * Groups filters into an inclusive list and an exclusive list, serialized as part of the saved
 * configuration.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GalroNix
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class FilterSettings
    {
        [DataMember]
        public List<Filter> inclusive_filters;
        [DataMember]
        public List<Filter> exclusive_filters;
      }
}
