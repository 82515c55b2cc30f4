/*
 * Wraps a data_type metadata row and maps its enumerated type to runtime types and value
 * conversion. DataTypeID and DataTypeName switch between backing fields and the attached row,
 * while IsNumeric, IsEntity and CanAggregate read _data in every mode. ConvertToDataType parses an
 * arbitrary value per type, falling back to defaults or null instead of throwing. GetCLRType
 * reports the matching runtime type for each enum member, except Entity, where the converter
 * yields a long id but GetCLRType gives the Entity class.
 */
using System;
using TALLENEX.TM.Framework.Metadata.Repository;
using TALLENEX.GalveVo.Framework.ContractModel.Metadata;

namespace TALLENEX.TM.Framework.DDL
{
    public class DataType : DDLObject<_data_type >
    {
        /// <summary>
        /// Backing field used only while disconnected.
        /// </summary>
        private TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum _dataTypeID;
        public TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum DataTypeID
        {
            get
            {
                if (_isDisconnected)
                {
                    return _dataTypeID;
                }
                // The row stores the id as a long; it is narrowed to int before the enum cast.
                return (TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum)(int)_data.data_type_id;
            }
            set
            {
                if (_isDisconnected)
                {
                    _dataTypeID = value;
                    return;
                }
                // Written back to the row as a long.
                _data.data_type_id = (long)value;
            }
        }

        // convert null arg to a null value
        private static object ConvertToDateTime(object val)
        {
            try
            {
                DateTime dt;                
                // When the normal parse fails on non-empty text, a fixed layout is read:
                // characters 0-3 year, 4-5 month, 6-7 day, 9-10 hour, 12-13 minute and 15-16
                // second. An empty string skips this block and returns DateTime.MinValue, which
                // TryParse leaves in dt.
                if (!DateTime.TryParse(val.ToString(), out dt) && !string.IsNullOrEmpty(val.ToString()))
                {
                    //can't be parsed, assume yyyyMMdd HH:mm:ss format
                    string tmp = (string)val;
                    int year = int.Parse(tmp.Substring(0, 4));
                    int month = int.Parse(tmp.Substring(4, 2));
                    int day = int.Parse(tmp.Substring(6, 2));
                    int hour = int.Parse(tmp.Substring(9, 2));
                    int min = int.Parse(tmp.Substring(12, 2));
                    int sec = int.Parse(tmp.Substring(15, 2));
                    dt = new DateTime(year, month, day, hour, min, sec);
                }
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null val throws on ToString in most branches and the catch returns null. An enum value
        /// with no case also returns null.
        /// </summary>
        public static object ConvertToDataType(object val, DataType dt)
        {
            try
            {
                switch (dt.DataTypeID)
                {
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Boolean:
                        bool booleanVal;
                        // Text that is not "true" or "false" in any letter case becomes false, not
                        // null.
                        if (!bool.TryParse(val.ToString(), out booleanVal))
                        {
                            booleanVal = false;
                        }
                        return booleanVal;
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Date:
                        return ConvertToDateTime(val);
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Entity:
                        long entityRef;
                        // Unparseable text becomes 0, so 0 is indistinguishable from a real
                        // reference to id 0.
                        if (!long.TryParse(val.ToString(), out entityRef))
                        {
                            entityRef = 0;
                        }
                        return entityRef;
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Number:
                        long integerval;
                        if (!long.TryParse(val.ToString(), out integerval))
                        {
                            integerval = 0;
                        }
                        return integerval;
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Decimal:
                        decimal moneyval;
                        if (!decimal.TryParse(val.ToString(), out moneyval))
                        {
                            // The invariant-culture Float parse is tried only after the
                            // current-culture parse fails; if both fail the result is 0.
                            if (!decimal.TryParse(val.ToString(), 
                                System.Globalization.NumberStyles.Float, 
                                System.Globalization.NumberFormatInfo.InvariantInfo, 
                                out moneyval))
                            {
                                moneyval = 0;
                            }
                        }
                        return moneyval;
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Text:
                        // Convert.ToString turns a null val into an empty string, so Text never
                        // yields null for null input.
                        return Convert.ToString(val);
                    case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Stream:
                        // A value that is not a byte array throws here and the catch returns null.
                        return (byte[])val;
                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }

        public object ConvertToDataType(object val)
        {
            return ConvertToDataType(val, this);
        }

        /// <summary>
        /// Returns null for an enum value with no case, matching the converter's default branch.
        /// </summary>
        public static Type GetCLRType(DataType dt)
        {
            switch (dt.DataTypeID)
            {
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Boolean:
                    return typeof(bool);
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Date:
                    return typeof(DateTime);
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Entity:
                    return typeof(TALLENEX.TM.Framework.DDL.Entity);
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Number:
                    return typeof(long);
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Decimal:
                    return typeof(decimal);
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Text:
                    return typeof(string);
                case TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum.Stream:
                    return typeof(byte[]);
                default:
                    return null;
            }
        }

        public Type GetCLRType()
        {
            return GetCLRType(this);
        }

        #region Public Routines

        private string _dataTypeName;
        /// <summary>
        /// data acces for the DataTypeName column in the data_type table
        /// </summary>
        public string DataTypeName
        {
            get
            {
                if (_isDisconnected)
                {
                    return _dataTypeName;
                }
                return _data.data_type_name;
            }
            set
            {
                if (_isDisconnected)
                {
                    _dataTypeName = value;
                    return;
                }
                _data.data_type_name = value;
            }
        }

        public bool IsNumeric
        {
            get
            {
                // Boolean counts as numeric here; reads _data, so it needs an attached row even in
                // disconnected mode.
                return (_data.data_type_id == (long)DataTypeEnum.Number || _data.data_type_id == (long)DataTypeEnum.Decimal || _data.data_type_id == (long)DataTypeEnum.Boolean);
            }
        }

        public bool IsEntity
        {
            get
            {
                return (_data.data_type_id == (long)DataTypeEnum.Entity);
            }
        }

        public bool CanAggregate
        {
            get
            {
                // Only Boolean is excluded, so Text, Date, Stream and Entity all report true.
                return _data.data_type_id != (long)DataTypeEnum.Boolean;
            }
        }

        #endregion

        #region IDDLObject Members

        public override long ID
        {
            // The enum is narrowed through int before widening to the long ID.
            get { return (int)DataTypeID; }
        }

        public override string Name
        {
            get { return DataTypeName; }
        }

        public override string Label
        {
            get { return DataTypeName; }
        }

        #endregion

        public override IMetadataObject CreateData()
        {
            return new _data_type();
        }

        public override DDLObject<_data_type> Clone(bool isDisconnected)
        {
            // The data type ID and the name are copied.
            DataType dt = _ddl.Create<DataType>(isDisconnected);
            dt.DataTypeID = DataTypeID;
            dt.DataTypeName = DataTypeName;

            return dt;
        }

        public override void LoadDisconnected(IMetadataObject data)
        {
            LoadDisconnected((_data_type)data);
        }

        #region Public Routines
        public void LoadDisconnected(_data_type data)
        {
            // The row's long id is cast straight to the enum without range checks.
            _dataTypeID = (TALLENEX.GalveVo.Framework.ContractModel.Metadata.DataTypeEnum)data.data_type_id;
            _dataTypeName = data.data_type_name;
        }
        #endregion
    }
}
