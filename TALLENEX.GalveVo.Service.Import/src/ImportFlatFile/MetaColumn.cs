namespace TALLENEX.GalveVo.Service.Import.ImportFlatFile
{
    /// <summary>
    /// Describes one column of an imported file or table: where it comes from (id, source name,
    /// ordinal, offset and length) and how it is stored (name, type code, length, decimals). The
    /// staging and source entities get one attribute per MetaColumn, named after Name.
    /// </summary>
    public class MetaColumn
    {
        public MetaColumn(int id, string sourceName, string name, string description, int ordinal, string dataType, int? length)
            : this(id, sourceName, name, description, ordinal, dataType, length, 0, 0, 0)
        {
        }

        public MetaColumn(int id, string sourceName, string name, string description, int ordinal, string dataType, int? length,
                          int decimals, int dataSourceId, int offset)
        {
            Id = id;
            SourceName = sourceName;
            Name = name;
            Description = description;
            Ordinal = ordinal;
            DataType = dataType;
            Length = length;
            Decimals = decimals;
            DataSourceId = dataSourceId;
            Offset = offset;
        }

        /// <summary>
        /// Row type id for a row definition read from the database, otherwise the column position.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// The column name as the file or table gives it, e.g. a raw header cell.
        /// </summary>
        public string SourceName { get; private set; }

        /// <summary>
        /// The column name used for the DataTable column and the entity attribute.
        /// </summary>
        public string Name { get; private set; }

        public string Description { get; private set; }

        public int Ordinal { get; private set; }

        public string DataType { get; private set; }

        /// <summary>
        /// Maximum length of a value; null, 0 or less (e.g. a DataColumn MaxLength of -1) means no
        /// limit.
        /// </summary>
        public int? Length { get; private set; }

        public int Decimals { get; private set; }

        public int DataSourceId { get; private set; }

        /// <summary>
        /// Start position of the field within a fixed-width record.
        /// </summary>
        public int Offset { get; private set; }
    }
}
