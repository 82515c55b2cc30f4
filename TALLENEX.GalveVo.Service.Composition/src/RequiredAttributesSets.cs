/*
 * Groups attributes in three sets: a list for the focus entity and two sorted lists keyed by long
 * ids.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Composition
{
    public class RequiredAttributesSets
    {
        public List<Attribute> FocusEntityAttributes { get; set; }
        public SortedList<long, List<Attribute>> RelatedEntitiesAttributes { get; set; }
        public SortedList<long, List<Attribute>> SourceAttributes { get; set; }
    }
}
