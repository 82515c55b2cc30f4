/*
 * Holds one field of a fixed-length record layout, stored as a row of adm.File_Layouts under a
 * record type. FileRecordType fills a list of these from its layout query and writes them back
 * with one insert per item, matching properties to columns by their DataField names.
 */
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Import.ImportHelpers
{
    public class FixedLengthLayoutItem
    {
        private long _file_record_type_id;
        private int _field_number;
        private bool _record_type_ind;
        private string _field_name;
        private int _field_start;
        private int _field_length;
        private int _precision;
        private int _scale;
        private long _field_data_type_id;

        /// <summary>
        /// FileRecordType.InsertLayoutItems overwrites this with the owning header's id before each
        /// insert, so a value a caller sets here does not survive a Commit.
        /// </summary>
        [DataField("file_record_type_id", true)]
        public long FileRecordTypeId
        {
            get { return _file_record_type_id; }
            set { _file_record_type_id = value; }
        }

        [DataField("field_number", true)]
        public int FieldNumber
        {
            get { return _field_number; }
            set { _field_number = value; }
        }

        [DataField("record_type_ind", true)]
        public bool RecordTypeInd
        {
            get { return _record_type_ind; }
            set { _record_type_ind = value; }
        }

        /// <summary>
        /// May be null in memory; the insert in FileRecordType writes null as an empty string.
        /// </summary>
        [DataField("field_name", true)]
        public string FieldName
        {
            get { return _field_name; }
            set { _field_name = value; }
        }

        [DataField("field_data_type_id", true)]
        public long FieldDataTypeId
        {
            get { return _field_data_type_id; }
            set { _field_data_type_id = value; }
        }

        /// <summary>
        /// Start and length are stored exactly as given; nothing in this class relates them to the
        /// record type's total length.
        /// </summary>
        [DataField("field_start", true)]
        public int FieldStart
        {
            get { return _field_start; }
            set { _field_start = value; }
        }

        [DataField("field_length", true)]
        public int FieldLength
        {
            get { return _field_length; }
            set { _field_length = value; }
        }

        [DataField("precision", true)]
        public int Precision
        {
            get { return _precision; }
            set { _precision = value; }
        }

        [DataField("scale", true)]
        public int Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }
    }
}
