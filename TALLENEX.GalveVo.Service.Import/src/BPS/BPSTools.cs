/*
 * Imports one vendor flat file end to end. ImportFile first has ImportBpsFile read the header's
 * key=value properties, pick a parser from programname (and hist_format for gethistory), and let
 * that parser split the file into data/meta file pairs. Each pair's meta file then gets a
 * TIMESTARTED column name. When the header carries timestarted, each data line also gets the
 * formatted start date appended. The pairs are wrapped as delimited flat-file jobs for one
 * destination table and handed to ImportFlatFileTools, whose execution history IDs are returned.
 * Any exception along the way is logged as a failed process and becomes a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TALLENEX.GalveVo.Service.Import.ImportDataDefinition;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.GalveVo.Service.Import.ImportFlatFile;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    public class BPSTools
    {
        /// <summary>
        /// Passed to every parser as its data delimiter, used as both delimiters of each import
        /// job, and placed before the appended date column.
        /// </summary>
        internal const char Delimiter = '|';
        /// <summary>
        /// Static, so each new BPSTools replaces the definition that every instance's
        /// AddFileToImportSet passes to its import jobs.
        /// </summary>
        private static ImportDataDefinition.ImportDataDefinition _fileImportDefinition;

        public BPSTools(ImportDataDefinition.ImportDataDefinition FileImportDefinition)
        {
			_fileImportDefinition = FileImportDefinition;
        }

        /// <summary>
        /// Returns one history ID list from ImportFlatFiles for all split pairs. On any exception,
        /// including the one ImportBpsFile throws for an unsupported file, it logs a failed process
        /// plus the system error and returns null, so callers must test for null.
        /// </summary>
        public List<Int64> ImportFile(Schema schema, string bpsFile, string tableName)
        {
            string sourceFileName = Path.GetFileName(bpsFile);
            try
            {
                //Parse the file
                LoggingManager.Info(string.Format("Starting import of {0} at {1}.", bpsFile, DateTime.Now));

                // Execute the Split
                List<BBSplitFileNames> outputFileNames = ImportBpsFile(bpsFile);

                // Execute the Import
                List<ImportFlatFile.ImportFlatFile> flatFilesToLoad = AddFileToImportSet(schema, 
                                                                                         tableName,
                                                                                         bpsFile,
                                                                                         outputFileNames);
                // The split and date-stamping steps must already be finished here, because these
                // jobs read the data and meta files that ImportBpsFile wrote.
                ImportFlatFile.ImportFlatFileTools importFlatFileTools = new ImportFlatFile.ImportFlatFileTools();
                List<Int64> executionHistoryID = importFlatFileTools.ImportFlatFiles(flatFilesToLoad);

                LoggingManager.Info(string.Format("Finished import of {0} at {1}.", bpsFile, DateTime.Now));

				return executionHistoryID;
            }
            catch (Exception ex)
            {
                TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.LogGalveVoProcess("Acquisition.2DImport", bpsFile).ProcessFailed(null, 0, 0);
                TALLENEX.GalveVo.Utilities.Logging.Manager.LoggingManager.LogGalveVoSystemError(ex);

				return null;
            }
        }

        /// <summary>
        /// Builds one delimited-data job per split pair, each with the same destination table name;
        /// the pair's TableSuffix is passed as a separate argument rather than added to the name
        /// here. An empty pair list gives an empty job list.
        /// </summary>
        private static List<ImportFlatFile.ImportFlatFile> AddFileToImportSet(Schema schema,
                                                       string tableName,
                                                       string sourceFilePath,
                                                       List<BBSplitFileNames> outputFileNames)
        {
            List<ImportFlatFile.ImportFlatFile> importFiles = new List<ImportFlatFile.ImportFlatFile>();

            foreach (BBSplitFileNames outputFileName in outputFileNames)
            {
                string destinationTableName = tableName;
                
                importFiles.Add(new ImportFlatFile.ImportDelimitedFlatFileWithVerticalMetadataFile(schema,
					                                                                               outputFileName.DataFileName,
					                                                                               outputFileName.MetaFileName,
					                                                                               destinationTableName,
					                                                                               BPSTools.Delimiter,
					                                                                               BPSTools.Delimiter,
					                                                                               0,
                                                                                                 0,
                                                                                                 outputFileName.TableSuffix,
                                                                                                 _fileImportDefinition));
            }
            return importFiles;
        }

        #region Bloomberg Parsing

        /// <summary>
        /// Scans the header, dispatches to a parser by programname, and stops with an exception on
        /// the error paths. It then post-processes every pair the parser returned (meta column name
        /// and date stamping) before returning them.
        /// </summary>
        private List<BBSplitFileNames> ImportBpsFile(string bpsFile)
        {
            string msg = string.Empty;
            bool exitWithErrors = false;

            //Get the format of the File
            Dictionary<string, string> bpsFileProperties = ScanBpsFileForProperties(bpsFile);

            List<BBSplitFileNames> outputFileNames = new List<BBSplitFileNames>();

            // Keys and header values were lowercased by ScanBpsFileForProperties, so a header line
            // such as PROGRAMNAME=GetData arrives here as key programname with value getdata and
            // matches the lowercase cases.
            if (bpsFileProperties.ContainsKey("programname"))
            {
                string bbProgramName = bpsFileProperties["programname"];

                // Each supported program builds its parser from the file path and the full
                // property set, and that parser's SplitTo2D result becomes the list post-processed
                // below.
                switch (bbProgramName)
                {
                    case "getdata":
                        GetData getData = new GetData(bpsFile, bpsFileProperties);
                        outputFileNames = getData.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "gethistory":
                        if (bpsFileProperties.ContainsKey("hist_format"))
                        {
                            string format = bpsFileProperties["hist_format"];
                            // A hist_format other than horizontal or vertical matches no case and
                            // sets no error, so outputFileNames stays empty and the import runs
                            // with no files.
                            switch (format)
                            {
                                case "horizontal":
                                    GetHistoryHoriz GetHistoryHorizClass = new GetHistoryHoriz(bpsFile, bpsFileProperties);
                                    outputFileNames = GetHistoryHorizClass.SplitTo2D(BPSTools.Delimiter);
                                    break;
                                case "vertical":
                                    msg = string.Format("Vertical History not supported, file: {0}", bpsFile);
                                    LogErrors(msg);
                                    exitWithErrors = true;
                                    break;
                            }
                        }
                        else
                        {
                            msg = string.Format("Error: The file {0} did not contain the 'hist_format=' field so the file format could not be determined.", bpsFile);
                            LogErrors(msg);
                            exitWithErrors = true;
                        }
                        break;
                    case "getticks":
                        GetTicks GetTicksClass = new GetTicks(bpsFile, bpsFileProperties);
                        outputFileNames = GetTicksClass.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "getallticks":
                        GetAllTicksBidAsk GetAllTicksClass = new GetAllTicksBidAsk(bpsFile, bpsFileProperties);
                        outputFileNames = GetAllTicksClass.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "getactions":
                        GetActions GetActionsClass = new GetActions(bpsFile, bpsFileProperties);
                        outputFileNames = GetActionsClass.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "getallfund":
                        GetAllFund getAllFundClass = new GetAllFund(bpsFile, bpsFileProperties);
                        outputFileNames = getAllFundClass.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "getcompany":
                        GetCompany getCompany = new GetCompany(bpsFile, bpsFileProperties);
                        outputFileNames = getCompany.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "getcorrections":
                        GetCorrections getCorrections = new GetCorrections(bpsFile, bpsFileProperties);
                        outputFileNames = getCorrections.SplitTo2D(BPSTools.Delimiter);
                        break;
                    case "getcalendar":
                        GetCalendar getCalendar = new GetCalendar(bpsFile, bpsFileProperties);
                        outputFileNames = getCalendar.SplitTo2D(BPSTools.Delimiter);
                        break;
                    // An unlisted program is logged under its own failed process transaction
                    // before the exception below is thrown.
                    default:
                        using (LoggingManager logTransaction = LoggingManager.LogGalveVoProcess("Acquisition.2DImport", bpsFile))
                        {
                            msg = string.Format("Unknown programname= {0}.", bbProgramName);
                            LoggingManager.Info(msg);
                            LoggingManager.LogGalveVoBusinessError(msg);
                            logTransaction.ProcessFailed(null, 0, 0);
                            exitWithErrors = true;
                        }
                        break;
                }
            }
            else
            {
                // With no programname entry no parser can be chosen, so this path fails the same
                // way as an unknown program.
                using (LoggingManager logTransaction = LoggingManager.LogGalveVoProcess("Acquisition.2DImport", bpsFile))

                {
                    msg = "File does not contain an entry for 'programname=' so it was impossible to determine the message type.";
                    LoggingManager.Info(msg);
                    LoggingManager.LogGalveVoBusinessError(msg);
                    logTransaction.ProcessFailed(null, 0, 0);
                    exitWithErrors = true;
                }

            }
            // Every error path leaves outputFileNames empty and msg set; msg is logged again and
            // thrown, and ImportFile's catch turns it into a null result.
            if (exitWithErrors)
            {
                LogErrors(msg);
                throw new Exception(msg);
            }

            foreach (BBSplitFileNames name in outputFileNames)
            {
                // Opened in append mode, so TIMESTARTED becomes the last column name after the
                // parser's meta lines. This is written for every pair, while the matching data
                // column is added below only when the header had timestarted.
                using (StreamWriter metaWriter = new StreamWriter(name.MetaFileName, true))
                {
                    metaWriter.WriteLine("TIMESTARTED");                  
                }

                FileInfo file = new FileInfo(name.DataFileName);
                string ext = "_tmp";
                string tempDate = string.Empty;
                // Used when the header has no dateformat; header values are lowercased, so they
                // compare directly with GetBPSDate's cases.
                string dateFormat = "mmddyyyy";
                string line = string.Empty;

                if (bpsFileProperties.ContainsKey("dateformat"))
                {
                    dateFormat = bpsFileProperties["dateformat"];
                }

                if (bpsFileProperties.ContainsKey("timestarted"))
                {
                    tempDate = GetBPSDate(bpsFileProperties["timestarted"], dateFormat);

                    // Copies the data file into a sibling _tmp file and appends the delimiter and
                    // date to each line. The first line containing END-OF-FILE and everything
                    // after it are dropped. For instance, a line a|b becomes a|b|D, where D is
                    // tempDate.
                    using (StreamReader reader = file.OpenText())
                    {
                        using (StreamWriter writer = new StreamWriter(name.DataFileName + ext, false))
                        {
                            writer.AutoFlush = true;
                            line = reader.ReadLine();

                            while (line != null)
                            {
                                if (line.Contains("END-OF-FILE"))
                                {
                                    break;
                                }
                                else
                                {
                                    line = string.Format("{0}{1}{2}", line, BPSTools.Delimiter, tempDate);
                                    writer.WriteLine(line);
                                    line = reader.ReadLine();
                                }
                            }
                        }
                    }
                    // The original must be deleted before the move, because the renamed temp file
                    // takes its exact path: Path.ChangeExtension turns X.Data.txt_tmp into
                    // X.Data.txt.
                    file.Delete();
                    FileInfo txtFile = new FileInfo(name.DataFileName + ext); //rename to .txt extension 
                    txtFile.MoveTo(Path.ChangeExtension(txtFile.FullName, ".txt"));
                }
            }

            return outputFileNames;
        }

        /// <summary>
        /// Reads header properties in two passes and never reads past START-OF-DATA. Before a line
        /// equal to start-of-fields (any case), every line whose first '=' sits at index 1 to 19 is
        /// stored with key and value lowercased. After that line, only lines containing timestarted
        /// are stored, split on '=' with the value's case kept. Dictionary.Add throws on a repeated
        /// key, and ImportFile's catch turns that into a null result.
        /// </summary>
        private Dictionary<string, string> ScanBpsFileForProperties(string sourceFile)
        {
            FileInfo file = new FileInfo(sourceFile);
            Dictionary<string, string> metaData = new Dictionary<string, string>();
            if (file != null)
            {
                // A missing file makes OpenText throw FileNotFoundException, which also ends in
                // ImportFile's catch.
                using (StreamReader reader = file.OpenText())
                {
                    int pos = 0;
                    string line = reader.ReadLine();

                    while (line != null && line.ToLower() != "start-of-fields")
                    {
                        if (line.IndexOf("=") > 0)
                        {
                            pos = line.IndexOf("=");
                            // Keys of 20 or more characters are skipped; for PROGRAMNAME=getdata
                            // the '=' is at index 11, so that line is kept.
                            if (pos < 20)
                                metaData.Add(line.Substring(0, pos).ToLower(), line.Substring(pos + 1, line.Length - (pos + 1)).ToLower());
                        }
                        line = reader.ReadLine();
                    }

                    while (line != null && line.ToLower() != "start-of-data")
                    {
                        if (line.IndexOf("=") > 0 && line.ToLower().Contains("timestarted"))
                        {
                            // Only the text between the first and second '=' becomes the value.
                            string[] tim = line.Split('=');
                            metaData.Add(tim[0].ToLower(), tim[1]);
                        }
                        line = reader.ReadLine();
                    }
                }
                return metaData;
            }
            else
            {
                string errMsg = string.Format("Error: Could not find the source file: {0}", sourceFile);
                LoggingManager.LogGalveVoBusinessError(errMsg);
                LoggingManager.Info(errMsg);
                return metaData;
            }
        }

        /// <summary>
        /// Reports the same message as both a system error and a business error.
        /// </summary>
        private void LogErrors(string msg)
        {
            LoggingManager.LogGalveVoSystemError(msg, null);
            LoggingManager.LogGalveVoBusinessError(msg);
        }

        //convert bloomberg date TIMESTARTED to given date format
        private string GetBPSDate(string dtStr, string dateformat)
        {
            string bpsDate = string.Empty;
            // Needs at least six space-separated tokens. Tokens 2, 1 and 5 are joined as '{2}
            // {1},{5}' and parsed by Convert.ToDateTime with the current culture, so fewer tokens
            // or an unparsable result throws, and the exception reaches ImportFile's catch.
            string[] strDate = dtStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime date = Convert.ToDateTime(string.Format("{0} {1},{2}", strDate[2], strDate[1], strDate[5]));

            // Each lowercase dateformat value maps to a .NET custom format whose '/' is replaced
            // by the current culture's date separator. A value with no case falls back to
            // MM/dd/yyyy, the same output as mmddyyyy.
            switch (dateformat)
            {
                case "yyyymmdd":
                    bpsDate = string.Format("{0:yyyyMMdd}", date);
                    break;
                case "mmddyyyy":
                    bpsDate = string.Format("{0:MM/dd/yyyy}", date);
                    break;
                case "mmddyy":
                    bpsDate = string.Format("{0:MM/dd/yy}", date);
                    break;
                case "dmmyy":
                    bpsDate = string.Format("{0:dd/MM/yy}", date);
                    break;
                case "dd-mmm-yy":
                    bpsDate = string.Format("{0:dd-MMM-yy}", date);
                    break;
                case "yyddmm":
                    bpsDate = string.Format("{0:y/dd/MM}", date);
                    break;
                case "yyyyddmm":
                    bpsDate = string.Format("{0:yyyy/dd/MM}", date);
                    break;
                case "yymmdd":
                    bpsDate = string.Format("{0:yy/MM/dd}", date);
                    break;
                case "yyyy/mm/dd":
                    bpsDate = string.Format("{0:yyyy/MM/dd}", date);
                    break;
                case "ddmmyyyy":
                    bpsDate = string.Format("{0:dd/MM/yyyy}", date);
                    break;
                case "mmyydd":
                    bpsDate = string.Format("{0:MM/yy/dd}", date);
                    break;
                case "mmyyyydd":
                    bpsDate = string.Format("{0:MM/yyyy/dd}", date);
                    break;
                case "ddyymm":
                    bpsDate = string.Format("{0:dd/yy/MM}", date);
                    break;
                case "ddyyyymm":
                    bpsDate = string.Format("{0:dd/yyyy/MM}", date);
                    break;
                default:
                    bpsDate = string.Format("{0:MM/dd/yyyy}", date);
                    break;
            }
            return bpsDate;
        }

        #endregion
    }
}
