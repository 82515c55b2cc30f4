/*
 * Stores a Bloomberg data request template and turns a filled-in form into a request file. Save
 * writes the base template row and then the Bloomberg row. It then deletes the template's
 * attribute, header option and field rows and adds them again from TemplateData. Prepare takes the
 * next request number and writes a text file with header, field and data sections. It stamps that
 * number on every form row, logs the file path and returns it. GetAllPrograms, GetAllReplyFiles,
 * AddReplyFile and AddProgram pass straight through to their repositories.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using TALLENEX.GalveVo.Framework.ContractModel.DataRequest;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.DataRequest
{
    /// <summary>
    /// BloombergDataRequestTemplate.
    /// </summary>
    public class BloombergDataRequestTemplate : DataRequestTemplate
    {
        /// <summary>
        /// Format arguments are the caller's prefix and the request number, so prefix "DR" and
        /// number 42 give "DRBBG_42.REQ".
        /// </summary>
        private const string FILE_NAME_PATTERN = "{0}BBG_{1}.REQ";

        private readonly BloombergDataRequestTemplateRepository _bloombergDataRequestTemplateRepository;
        private readonly DataRequestProgramRepository _dataRequestProgramRepository;
        private readonly DataRequestReplyFileRepository _dataRequestReplyFileRepository;
        private readonly DataRequestFile _dataRequestFile;
      
        /// <summary>
        /// Initializes a new instance of the <see cref="BloombergDataRequestTemplate"/> class.
        /// </summary>
        /// <param name="ddlService">The DDL service.</param>
        /// <param name="dal">The dal.</param>
        public BloombergDataRequestTemplate(DDLService ddlService, SimpleDataAccess dal)
            : base(ddlService, dal)
        {
            // All four repositories are built from the same dal, so they share its connection.
            _bloombergDataRequestTemplateRepository = new BloombergDataRequestTemplateRepository(ddlService, dal);
            _dataRequestProgramRepository = new DataRequestProgramRepository(dal.Connection);
            _dataRequestReplyFileRepository = new DataRequestReplyFileRepository(dal.Connection);
            _dataRequestFile = new DataRequestFile(dal.Connection);
            // These five attributes name the DataTable columns that
            // DataRequestForm.RefreshRequestItemsColumns creates. Prepare reads market_sector,
            // security and security_id from those columns and writes request_id, so the columns
            // must exist when a form is prepared.
            TemplateData = new BloombergDataRequestTemplateData
                {
                    // set mandatory fields (cannot be changed by user)
                    Attributes = new List<DataRequestTemplateAttributeData>()
                        {
                           new DataRequestTemplateAttributeData {FieldName = "ACID", FieldLabel = "TALLENEX ID", UnderlyingColumnName = "ac id", Show = true},
                           new DataRequestTemplateAttributeData {FieldName = "YELLOWKEY", FieldLabel = "Market Sector", UnderlyingColumnName = "market_sector", Show = true},
                           new DataRequestTemplateAttributeData {FieldName = "SECURITY", FieldLabel = "Security", UnderlyingColumnName = "security", Show = true},
                           new DataRequestTemplateAttributeData {FieldName = "SECID", FieldLabel = "Identifier", UnderlyingColumnName = "security_id", Show = true},
                           new DataRequestTemplateAttributeData {FieldName = "request_id", FieldLabel = "request_id", UnderlyingColumnName = "request_id", Show = true},
                        },
                };
        }
        #region Repository methods
        /// <summary>
        /// Saves
        /// </summary>
        /// <returns></returns>
        public override int Save()
        {
            // An Id equal to zero marks a template that has not been stored yet and selects the
            // insert branch.
            var isNewTemplate = TemplateData.Id == default(int);
            var result = TemplateData.Id;

            if (!isNewTemplate)
            {
                // On update the base row is written before the Bloomberg row, and result keeps the
                // existing Id.
                base.Update();
                _bloombergDataRequestTemplateRepository.Update((BloombergDataRequestTemplateData)TemplateData);
            }
            else
            {
                // The new Id from the base save is put on TemplateData before the Bloomberg row
                // and child rows are written, so they all reference it.
                result = base.Save();
                TemplateData.Id = result;
                _bloombergDataRequestTemplateRepository.Save((BloombergDataRequestTemplateData)TemplateData);
            }

            
            // Child rows are deleted and added again, so after any Save they match TemplateData
            // exactly and a repeated Save does not duplicate them.
            _bloombergDataRequestTemplateRepository.DeleteAttributesByTemplateId(TemplateData.Id);
            _bloombergDataRequestTemplateRepository.DeleteHeaderOptionsByTemplateId(TemplateData.Id);
            _bloombergDataRequestTemplateRepository.DeleteFieldsByTemplateId(TemplateData.Id);

            foreach (var dataRequestTemplateAttribute in TemplateData.Attributes)
            {
                AddAttribute(dataRequestTemplateAttribute);
            }

            // HeaderOptions holds one option per line, and every "=" becomes "," before storage,
            // so "A=B" is stored as "A,B". An empty string adds nothing. A null value makes the
            // StringReader constructor throw after the template row is already saved.
            var sr = new StringReader(((BloombergDataRequestTemplateData)TemplateData).HeaderOptions);
            //Read the first line of text
            var line = sr.ReadLine();

            //Continue to read until you reach end of file
            while (line != null)
            {
                AddHeaderOption(line.Replace("=", ","));
                //Read the next line
                line = sr.ReadLine();
            }

            // Field lines are stored unchanged, one row per line.
            sr = new StringReader(((BloombergDataRequestTemplateData)TemplateData).Fields);
            //Read the first line of text
            line = sr.ReadLine();

            //Continue to read until you reach end of file
            while (line != null)
            {
                AddField(line);
                //Read the next line
                line = sr.ReadLine();
            }

            // The result is the existing Id on update or the newly assigned Id on insert.
            return result;
        }

        private void AddField(string item)
        {
            _bloombergDataRequestTemplateRepository.AddField(TemplateData.Id, item);
        }

        private void AddHeaderOption(string item)
        {
            _bloombergDataRequestTemplateRepository.AddHeaderOption(TemplateData.Id, item);
        }
        #endregion

        #region IDataRequestTemplate interface
        /// <summary>
        /// Loads the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public override DataRequestTemplateData Load(long id)
        {
            // The repository result replaces TemplateData outright, including the default
            // attributes set in the constructor.
            TemplateData = _bloombergDataRequestTemplateRepository.GetById(id);
            return TemplateData;
        }

        /// <summary>
        /// Gets all programs.
        /// </summary>
        /// <returns></returns>
        public IList<DataRequestProgramData> GetAllPrograms()
        {
            return _dataRequestProgramRepository.GetAll();
        }

        /// <summary>
        /// Gets all reply files.
        /// </summary>
        /// <returns></returns>
        public IList<DataRequestTemplateReplyFileData> GetAllReplyFiles()
        {
            return _dataRequestReplyFileRepository.GetAll();
        }

        /// <summary>
        /// Adds the reply file.
        /// </summary>
        /// <param name="replyFile">The reply file.</param>
        /// <returns></returns>
        public object AddReplyFile(string replyFile)
        {
            return _dataRequestReplyFileRepository.Save(new DataRequestTemplateReplyFileData { Name = replyFile });
        }

        /// <summary>
        /// Adds the program.
        /// </summary>
        /// <param name="program">The program to add.</param>
        /// <returns></returns>
        public object AddProgram(string program)
        {
            return _dataRequestProgramRepository.Save(new DataRequestProgramData { Name = program });
        }

        /// <summary>
        /// Prepares the file.
        /// </summary>
        /// <param name="form">The form.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileNamePrefix">The file name prefix.</param>
        /// <returns>The file path.</returns>
        public override string Prepare(DataRequestForm form, string filePath, string fileNamePrefix)
        {
            var template = (BloombergDataRequestTemplateData)form.Template.TemplateData;
            // The number is the file repository's last Id plus one. It appears in the file name,
            // the comment line and the request_id of every row.
            var nextReqId = GetNextRequestNumber();
            var file = Path.Combine(filePath, string.Format(FILE_NAME_PATTERN, fileNamePrefix, nextReqId));

            var sb = new StringBuilder();
            sb.AppendLine("START-OF-FILE");
            // HeaderOptions is written as stored, with "=" intact, and without a line break added.
            // The REPLYFILENAME line starts on a new line only if HeaderOptions ends with one.
            sb.Append(template.HeaderOptions);

            sb.AppendFormat("REPLYFILENAME={0}", template.ReplyFile.Name);
            sb.AppendLine();

            // RUNDATE and TIME are written only when a run time is set. A run time of 14:05 gives
            // TIME=1405.
            if (form.FormData.RunDateTime != null)
            {
                sb.AppendFormat("RUNDATE={0}", form.FormData.RunDateTime.Value.ToString("yyyyMMdd"));
                sb.AppendLine();

                sb.AppendFormat("TIME={0}", form.FormData.RunDateTime.Value.ToString("HHmm"));
                sb.AppendLine();
            }
            
            sb.AppendFormat("PROGRAMNAME={0}", template.Program.Name);
            sb.AppendLine();

            // This line starts with "#" and records the form name and request number inside the
            // file.
            sb.AppendFormat("#ACI request form: {0}; ACI request number: {1}", form.Template.TemplateData.FormName, nextReqId);
            sb.AppendLine();
           

            sb.AppendLine("START-OF-FIELDS");
            // Each field line is copied with its own line ending, so every field sits on a
            // separate line between the markers.
            var sr = new StringReader(template.Fields);
            var line = sr.ReadLine();

            //Continue to read until you reach end of file
            while (line != null)
            {
                sb.AppendLine(line);
                //Read the next line
                line = sr.ReadLine();
            }

            sb.AppendLine("END-OF-FIELDS");
            sb.AppendLine("START-OF-DATA");

            // ReadOnly is cleared so the loop below can write the request number into each row.
            form.FormData.RequestItems.Columns["request_id"].ReadOnly = false;

            foreach (System.Data.DataRow dr in form.FormData.RequestItems.Rows)
            {
                var requestItem = new DataRequestFormRequestItemData();
                requestItem.MarketSector = dr["market_sector"].ToString();
                requestItem.Security = dr["security"].ToString();
                requestItem.SecurityId = dr["security_id"].ToString();
              
                // Exactly one of the four conditions holds for each row. With security "ABC",
                // sector "Equity" and identifier "X1", the output is "ABC Equity|X1|". With the
                // identifier only, it is "ABC |X1". With the sector only, it is "ABC Equity". With
                // neither, it is "ABC".
                if (string.IsNullOrEmpty(requestItem.MarketSector) && string.IsNullOrEmpty(requestItem.SecurityId))
                {
                    sb.AppendFormat("{0}", requestItem.Security);
                }

                if (!string.IsNullOrEmpty(requestItem.MarketSector) && string.IsNullOrEmpty(requestItem.SecurityId))
                {
                    sb.AppendFormat("{0} {1}", requestItem.Security, requestItem.MarketSector);
                }

                if (string.IsNullOrEmpty(requestItem.MarketSector) && !string.IsNullOrEmpty(requestItem.SecurityId))
                {
                    sb.AppendFormat("{0} |{1}", requestItem.Security, requestItem.SecurityId);
                }

                if (!string.IsNullOrEmpty(requestItem.MarketSector) && !string.IsNullOrEmpty(requestItem.SecurityId))
                {
                    sb.AppendFormat("{0} {1}|{2}|", requestItem.Security, requestItem.MarketSector, requestItem.SecurityId);
                }

                // The line break is added after whichever case matched, so each row is one data
                // line.
                sb.AppendLine();
                //update of request item id
                dr["request_id"] = nextReqId;
            }

            sb.AppendLine("END-OF-DATA");
            sb.AppendLine("END-OF-FILE");

            // The StreamWriter creates or overwrites the file at that path, and Close flushes the
            // text to disk.
            var sw = new StreamWriter(file);
            sw.Write(sb.ToString());
            sw.Close();

            // The path is logged only after the file is written. The full path is returned for
            // DataRequestForm.Request to upload.
            _dataRequestFile.Log(file);
            return file;
        }

        /// <summary>
        /// Returns underlying schema id to create ACI columns.
        /// </summary>
        /// <returns></returns>
        public override long GetUnderlyingSchemaId()
        {
                // The base repository returns the schema id as an object, and Convert.ToInt64
                // turns it into a long.
                return System.Convert.ToInt64(DataRequestTemplateRepository.GetDataRequestSchemaId());

        }
        #endregion
    }
}
