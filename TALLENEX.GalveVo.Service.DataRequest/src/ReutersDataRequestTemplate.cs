/*
 * Builds Reuters data request templates and turns a filled-in request form into an XML
 * ReportRequest file. The constructor connects several repositories and a file logger to the same
 * data access connection, and it sets a default attribute list. Save stores the base template
 * first and then the Reuters-specific record under the same id, and then rewrites the attribute
 * rows. Prepare draws one request number and writes one Instrument element per form row. It stamps
 * that number into each row's request_id and logs the finished file path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Xml;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;
using TALLENEX.GalveVo.Service.Import;
using TALLENEX.TM.Framework.DDL;


namespace TALLENEX.GalveVo.Service.DataRequest
{
    public class ReutersDataRequestTemplate : DataRequestTemplate
    {
        /// <summary>
        /// File name is prefix + "RRRF" + input list description + timestamp, e.g. prefix "X", list
        /// "EQ", time 2024-03-05 14:07 gives "XRRRFEQ202403051407.xml".
        /// </summary>
        private const string FILE_NAME_PATTERN = "{0}RRRF{1}{2}.xml";
        /// <summary>
        /// "HH" is the 24-hour clock, so requests at 02:07 and 14:07 on the
        /// same day produce different names.
        /// </summary>
        private const string FILE_NAME_DATETIME_FORMAT = "yyyyMMddHHmm";

        /// <summary>
        /// Reads and writes the Reuters-specific template record and its attribute rows. It is the
        /// only repository here built from the DDL service and the whole data access object; the
        /// others take just its connection.
        /// </summary>
        private ReutersDataRequestTemplateRepository _reutersDataRequestTemplateRepository;
        private DataRequestInputListItmeRepository _dataRequestInputListItmeRepository;
        private DataRequestReportTemplateRepository _dataRequestReportTemplateRepository;
        private DataRequestScheduleRepository _dataRequestScheduleRepository;
        /// <summary>
        /// Receives, through Log, the path of each file that Prepare has finished writing.
        /// </summary>
        private DataRequestFile _dataRequestFile;



        public ReutersDataRequestTemplate(DDLService ddlService, SimpleDataAccess dal)
            : base(ddlService, dal)
        {

            _reutersDataRequestTemplateRepository = new ReutersDataRequestTemplateRepository(ddlService, dal);
            _dataRequestInputListItmeRepository = new DataRequestInputListItmeRepository(dal.Connection);
            _dataRequestReportTemplateRepository = new DataRequestReportTemplateRepository(dal.Connection);
            _dataRequestScheduleRepository = new DataRequestScheduleRepository(dal.Connection);
            _dataRequestFile = new DataRequestFile(dal.Connection);

            // The underlying column names here match the ones Prepare reads by literal name
            // (security_id, security, description, user_def_id, market_sector, request_id).
            // Prepare does not look them up through these entries.
            TemplateData = new ReutersDataRequestTemplateData
                               {

                                   Attributes = new List<DataRequestTemplateAttributeData>()
                                                    {
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "ACID",
                                                            FieldLabel = "TALLENEX ID",
                                                            UnderlyingColumnName = "ac id"
                                                        },
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "IdentifierType",
                                                            FieldLabel = "Identifier",
                                                            UnderlyingColumnName = "security_id"
                                                        },
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "Identifier",
                                                            FieldLabel = "Security",
                                                            UnderlyingColumnName = "security"
                                                        },
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "Exchange",
                                                            FieldLabel = "Exchange",
                                                            UnderlyingColumnName = "market_sector"
                                                        },
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "Description",
                                                            FieldLabel = "Description",
                                                            UnderlyingColumnName = "description"
                                                        },
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "UserDefinedIdentifier",
                                                            FieldLabel = "SNS ID",
                                                            UnderlyingColumnName = "user_def_id"
                                                        },
                                                        new DataRequestTemplateAttributeData()
                                                        {
                                                            FieldName = "request_id",
                                                            FieldLabel = "request_id",
                                                            UnderlyingColumnName = "request_id"
                                                        },
                                                    }
                               };

        }

        /// <summary>
        /// Returns the template id: the existing one on update, or the new one from the base
        /// insert.
        /// </summary>
        public override int Save()
        {
            // An Id of 0 marks a template not yet stored; any other value is treated as an
            // existing row to update.
            bool isDBRecordExist = TemplateData.Id != 0;
            int id = TemplateData.Id;
            if (isDBRecordExist)
            {
                // update
                base.Update();
                // The cast throws InvalidCastException if TemplateData has been set to an object
                // that is not ReutersDataRequestTemplateData.
                _reutersDataRequestTemplateRepository.Update((ReutersDataRequestTemplateData)TemplateData);
            }
            else
            {
                // insert
                id = base.Save();
                // The id is copied back before the Reuters insert, so both records share it and
                // the attribute rewrite below targets it.
                TemplateData.Id = id;
                _reutersDataRequestTemplateRepository.Save((ReutersDataRequestTemplateData)TemplateData);
            }

            // Attributes are replaced wholesale: every stored row for the template is deleted and
            // each in-memory attribute is added again. An empty Attributes list therefore leaves
            // none stored.
            _reutersDataRequestTemplateRepository.DeleteAttributesByTemplateId(TemplateData.Id);
            foreach (DataRequestTemplateAttributeData attributeItem in TemplateData.Attributes)
            {
                AddAttribute(attributeItem);
            }

            return id;

        }

        /// <summary>
        /// Replaces TemplateData with the repository's record, so later Save or Prepare calls work
        /// on the loaded data.
        /// </summary>
        public override DataRequestTemplateData Load(long id)
        {
            TemplateData = _reutersDataRequestTemplateRepository.GetById(id);
            return (TemplateData);
        }

        /// <summary>
        /// These three Add methods and the three GetAll methods below pass straight through to
        /// their repositories and add no checks of their own.
        /// </summary>
        public object AddInputList(string item)
        {
            return _dataRequestInputListItmeRepository.AddInputList(item);
        }
        public object AddReportTemplate(string item)
        {
            return _dataRequestReportTemplateRepository.AddReportTemplate(item);
        }
        public object AddSchedule(string item)
        {
            return _dataRequestScheduleRepository.AddSchedule(item);
        }

        public IList<DataRequestInputListItemData> GetAllInputLists()
        {
            return (_dataRequestInputListItmeRepository.GetAllInputLists());
        }
        public IList<DataRequestReportTemplateItemData> GetAllReportTemplates()
        {
            return (_dataRequestReportTemplateRepository.GetAllReportTemplates());
        }

        public IList<DataRequestScheduleItemData> GetAllSchedules()
        {
            return (_dataRequestScheduleRepository.GetAllSchedules());
        }

        /// <summary>
        /// Writes the request file and returns its full path. form.Template.TemplateData must be
        /// ReutersDataRequestTemplateData with an InputListItem, or the file name building throws.
        /// RequestItems must have every column read below, or the row lookup throws.
        /// </summary>
        public override string Prepare(DataRequestForm form, string filePath, string fileNamePrefix)
        {
            var templateData = form.Template.TemplateData as ReutersDataRequestTemplateData;

            // Drawn once per call, so every Instrument in one file shares it: a form with 3 rows
            // sets request_id to the same number on all 3.
            int nextRequestNumber = GetNextRequestNumber();

            // DateTime.Now is local time cut to the minute. Two calls in the same minute with the
            // same prefix and list description give the same name, and the writer below then
            // truncates and overwrites the earlier file.
            string fileName = String.Format(FILE_NAME_PATTERN, fileNamePrefix, templateData.InputListItem.Description, DateTime.Now.ToString(FILE_NAME_DATETIME_FORMAT));
            // filePath must name an existing directory, because the writer does not create one.
            fileName = Path.Combine(filePath, fileName);

            // Clearing the read-only flag lets the request_id assignment inside the row loop
            // succeed instead of throwing ReadOnlyException.
            form.FormData.RequestItems.Columns["request_id"].ReadOnly = false;

            // With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding attribute
            // out of the XML declaration.
            using (var writer = new XmlTextWriter(fileName, null))
            {

                writer.WriteStartDocument();
                // The XML comment carries the form name and the same request number that is
                // stamped into each row.
                writer.WriteComment(String.Format("ACI request form: {0}; ACI request number: {1}", form.Template.TemplateData.FormName, nextRequestNumber));

                writer.WriteStartElement("ReportRequest", "http://www.reuters.com/Datascope/ReportRequest.xsd");
                writer.WriteStartElement("InputList");

                writer.WriteStartElement("InputListAction");
                // Written as the value's ToString text.
                writer.WriteString(templateData.InputListAction.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Name");
                writer.WriteString(templateData.InputListItem.Description);
                writer.WriteEndElement();

                // Rows are written in table order, one Instrument each. An empty table yields an
                // InputList holding only its action and name.
                foreach (DataRow row in form.FormData.RequestItems.Rows)
                {

                    writer.WriteStartElement("Instrument");

                    writer.WriteStartElement("IdentifierType");
                    // Values go through ToString, so a DBNull identifier type or identifier
                    // becomes an empty element rather than being skipped.
                    writer.WriteString(row["security_id"].ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("Identifier");
                    writer.WriteString(row["security"].ToString());
                    writer.WriteEndElement();

                    // Description and the user-defined identifier are optional: a DBNull or empty
                    // value leaves the element out entirely.
                    var description = row["description"].ToString();
                    if (!String.IsNullOrEmpty(description))
                    {
                        writer.WriteStartElement("Description");
                        writer.WriteString(description);
                        writer.WriteEndElement();
                    }

                    var userDefId = row["user_def_id"].ToString();
                    if (!String.IsNullOrEmpty(userDefId))
                    {
                        writer.WriteStartElement("UserDefinedIdentifier");
                        writer.WriteString(userDefId);
                        writer.WriteEndElement();
                    }


                    var exchange = row["market_sector"].ToString();
                    // market_sector may hold several exchanges separated by ';'. For example
                    // "A;;B" splits into "A", "", "B" and writes two Exchange elements, while an
                    // empty value writes none. Parts are not trimmed, so "A; B" writes " B" with
                    // its leading space.
                    foreach (var individualExchange in exchange.Split(';'))
                    {
                        if (!String.IsNullOrEmpty(individualExchange))
                        {
                            writer.WriteStartElement("Exchange");
                            writer.WriteString(individualExchange);
                            writer.WriteEndElement();
                        }
                    }


                    // Each row is stamped as it is written, so if writing fails partway, the rows
                    // already passed keep the new number.
                    row["request_id"] = nextRequestNumber;

                    writer.WriteEndElement(); //Instrument
                }
                writer.WriteEndElement();//InputList
                writer.WriteEndElement();//ReportRequest
                writer.WriteEndDocument();

                // Closing before the using block ends flushes the file, so it is complete when Log
                // receives its path.
                writer.Close();
            }
            // Reached only after the file is fully written; an exception above skips logging and
            // passes to the caller.
            _dataRequestFile.Log(fileName);
            return fileName;

        }

        public override long GetUnderlyingSchemaId()
        {
            // The repository's value is converted to long with Convert.ToInt64 before it is
            // returned.
            return Convert.ToInt64(DataRequestTemplateRepository.GetDataRequestSchemaId());
        }
    }
}
