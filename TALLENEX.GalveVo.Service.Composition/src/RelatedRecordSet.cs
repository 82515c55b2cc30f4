/*
 * Holds the source rows gathered for one bucket, keyed by source or entity name, with the bucket
 * id, an override count and the processed row ids used in override lookups. Values are read by
 * dotted attribute name: the last segment names the field and the segments before it name the row.
 */
using System.Collections.Generic;

namespace TALLENEX.GalveVo.Service.Composition
{
    public class RelatedRecordSet
    {
        /// <summary>
        /// One row per source name; each Add overload throws on a name that is already present,
        /// except the field-level Add, which adds to the existing row.
        /// </summary>
        public Dictionary<string, SourceRow> RelatedDataRows { get; set; }

        public long BucketId { get; set; }

        public int OverridesCount { get; set; }

        public List<long> ProcessedRowIds { get; set; }

        public RelatedRecordSet()
        {
            RelatedDataRows = new Dictionary<string, SourceRow>();
        }

        public void Add(string sourceName, SourceRow sourceRow)
        {
            RelatedDataRows.Add(sourceName, sourceRow);
        }

        public void Add(string sourceName, Dictionary<string, string> sourceRow)
        {
            // A SourceRow is stored as given, a plain dictionary is copied into a new SourceRow,
            // and null is stored as null.
            RelatedDataRows.Add(sourceName, sourceRow == null || sourceRow is SourceRow ? (SourceRow)sourceRow : new SourceRow(sourceRow));
        }

        /// <summary>
        /// Creates the entity's row on first use, so fields can be added one at a time; a repeated
        /// field name throws from the row's Add.
        /// </summary>
        public void Add(string fullyQualifiedEntityName, string fieldName, string value)
        {
            if (RelatedDataRows.ContainsKey(fullyQualifiedEntityName))
            {
                RelatedDataRows[fullyQualifiedEntityName].Add(fieldName, value);
            }
            else
            {
                SourceRow sourceRow = new SourceRow();
                RelatedDataRows.Add(fullyQualifiedEntityName, sourceRow);
                sourceRow.Add(fieldName, value);
            }
        }

        /// <summary>
        /// Returns null when the name has an unsupported number of segments, or when the row or
        /// field is missing.
        /// </summary>
        public string GetDataForAttribute(string FullyQualifiedAttributeName)
        {
            string recordKey;
            string fieldName;

            SetRecordKeyAndField(FullyQualifiedAttributeName, out recordKey, out fieldName);

            if (RelatedDataRows.ContainsKey(recordKey) && RelatedDataRows[recordKey].ContainsKey(fieldName))
            {
                return RelatedDataRows[recordKey][fieldName];
            }

            return null;
        }
  
        public string GetEmptyWhenNullDataForAttribute(string FullyQualifiedAttributeName)
        {
            string atributeValue = GetDataForAttribute(FullyQualifiedAttributeName);

            if (string.IsNullOrEmpty(atributeValue))
            {
                return string.Empty;
            }

            return atributeValue;
        }

        /// <summary>
        /// Example: "a.b.c.d" gives row key "a.b.c" and field "d"; "a.b" gives row "a" and field
        /// "b". Names with one segment or more than four yield empty key and field.
        /// </summary>
        public static void SetRecordKeyAndField(string attributeName, out string recordKey, out string fieldName)
        {
            string[] elements = attributeName.Split('.');

            switch (elements.Length)
            {
                case 4: recordKey = string.Format("{0}.{1}.{2}", elements[0], elements[1], elements[2]);
                        fieldName = elements[3];
                        break;

                case 3: recordKey = string.Format("{0}.{1}", elements[0], elements[1]);
                        fieldName = elements[2];
                        break;

                case 2: recordKey = string.Format("{0}", elements[0]);
                        fieldName = elements[1];
                        break;

                default:
                        recordKey = string.Empty;
                        fieldName = string.Empty;
                        break;
            }
        }
    }
}
