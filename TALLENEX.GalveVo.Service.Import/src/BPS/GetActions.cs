using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Text.RegularExpressions;
using System.Diagnostics;
using TALLENEX.TM.Utilities;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    /// <summary>    
    ///Corporate actions data
    /// </summary>
    public class GetActions : BPS
    {
        #region Constructors

        public GetActions(string vendorFileName,
                          Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties)
        {
        }

        #endregion

        #region BPS

        /// <summary>
        /// Method processes the files as per the instructions received in the properties collection.
        /// This program was designed to split the file in the source as the back end is able to map the header fields with their respective data values at run time
        /// this reduces parsing efforts drastically.
        ///Implementation is as follows
        ///Section 1: File Section
        ///    This section is going to be part of the data fields section as it is common to each and every record [Row Starts with START-OF-FILE flag]
        ///        Theory: Section one will always have 17 columns as the file starting marks and ending marks are fixed
        ///Section 2: Fields
        ///    This section is going to be part of the meta data fields section [Row Starts with START-OF-FIELDS flag]
        ///Section 3: Data
        ///    This section is responsible for the data of each field inside section three [Row Starts with START-OF-DATA flag]
        ///Section 4: File EOF
        ///    This section marks the end of the section 3 i.e data section
        ///Moreover when a row start with duplicate flag it should be split into another output path.
        /// </summary>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {
            //construct varaibles
            List<BBSplitFileNames> splitFileNames = new List<BBSplitFileNames>();
            bool sectionStartRow = false;
            bool sectionEnd = false;

            LoggingManager.Debug("Starting to split file.");

            FileInfo file = new FileInfo(this.VendorFileName);

            if (file.Exists)
            {
                //local vars
                string line = null;
                int sectionFlags = 0;

                Regex sCommentSection = new Regex("^#");
                bool bStartFileSection = false;
                Regex sStartFileSection = new Regex("^START-OF-FILE");
                Regex eFileSection = new Regex("^END-OF-FILE");

                bool bStartFieldsSection = false;
                Regex sStartFieldsSection = new Regex("^START-OF-FIELDS");
                Regex eFieldsSection = new Regex("^END-OF-FIELDS");

                bool bStartDataSection = false;
                Regex sStartDataSection = new Regex("^START-OF-DATA");
                Regex eDataSection = new Regex("^END-OF-DATA");

                // Definition of files
                BBSplitFileNames fileNames = this.CreateFileNames();
                // These two writers are opened before the try block, so they are closed in finally
                // even when parsing fails.
                StreamWriter bufferNDat = new StreamWriter(fileNames.NDatFileName, false); //file with the secure id path of the record containing a corresponding applicable record defined in this file
                StreamWriter bufferEXEP = new StreamWriter(fileNames.ExepFileName, false); //file with error codes

                try
                {
                    using (StreamReader reader = file.OpenText())
                    {
                        //going it line by line
                        line = reader.ReadLine();
                        while (line != null)
                        {
                            //anti_trim data
                            line = line.Trim();
                            // Start flags are recorded on this line, but end flags are cleared
                            // only after the switch. That lets start and end marker lines be
                            // matched to their own ignored cases.
                            sectionFlags = 0;
                            sectionStartRow = false;
                            sectionEnd = false;

                            if (!string.IsNullOrEmpty(line) && !sCommentSection.IsMatch(line))
                            {
                                if (sStartFileSection.IsMatch(line))
                                {
                                    bStartFileSection = true;
                                    sectionStartRow = true;
                                }

                                if (sStartFieldsSection.IsMatch(line))
                                {
                                    bStartFieldsSection = true;
                                    sectionStartRow = true;
                                }

                                if (sStartDataSection.IsMatch(line))
                                {
                                    bStartDataSection = true;
                                    sectionStartRow = true;
                                }

                                if (eFileSection.IsMatch(line))
                                {
                                    sectionEnd = true;
                                }

                                if (eFieldsSection.IsMatch(line))
                                {
                                    sectionEnd = true;
                                }

                                if (eDataSection.IsMatch(line))
                                {
                                    sectionEnd = true;
                                }

                                // Flags are packed as bits in the order file, fields, data, start
                                // row, end row. For example, 16 means file only, 20 means file and
                                // data, and 17, 18, 21 and 22 are marker rows.
                                sectionFlags = GetSectionStatus(bStartFileSection, bStartFieldsSection, bStartDataSection, sectionStartRow, sectionEnd);

                                switch (sectionFlags)
                                {
                                    case 0:
                                        //comments under the file - particularly duplicates
                                        bufferEXEP.WriteLine(line);
                                        break;
                                    case 16:
                                        bufferNDat.WriteLine(line);
                                        break;
                                    case 20:
                                        line = line.TrimEnd(dataDelimiter);
                                        var fields = line.Split(dataDelimiter);
                                        //recordtype that is '0'
                                        if (fields[3] == "0")
                                        {
                                            string fundamentalsType = fields[5]; //this is 6th field from FIELDS Section and it determines what kind of [Record] this row belongs too ex: YearlyFundamentals, QuarterlyFundamentals, AdminShares

                                            string tabletype = fields[6];
                                            // Rows of table type "D" are all grouped under "D",
                                            // whatever their action type is.
                                            if (tabletype == "D")
                                            {
                                                fundamentalsType = tabletype;
                                            }


                                            // The meta header comes from the first row of each
                                            // group, so later rows in that group must share its
                                            // field layout.
                                            if (!writersHash.ContainsKey(fundamentalsType))
                                            {
                                                BBSplitFileNames names = this.CreateFileNames(fundamentalsType);
                                                splitFileNames.Add(names);
                                                writersHash.Add(fundamentalsType, new WritersCollection(names.DataFileName, names.MetaFileName));
                                                AddFieldsToMetaBuffer(fields, writersHash[fundamentalsType].MetaDataWriter);
                                            }

                                            AddDataLine(fields, writersHash[fundamentalsType].DataWriter);
                                        }
                                        break;
                                    case 17:
                                    case 18:
                                    case 21:
                                    case 22:
                                        break;
                                    default:
                                        bufferEXEP.WriteLine(line);
                                        break;
                                }
                                if (eFileSection.IsMatch(line))
                                {
                                    bStartFileSection = false;
                                }

                                if (eFieldsSection.IsMatch(line))
                                {
                                    bStartFieldsSection = false;
                                }

                                if (eDataSection.IsMatch(line))
                                {
                                    bStartDataSection = false;
                                }
                            }
                            line = reader.ReadLine();
                        }
                    }
                }
                finally
                {
                    //Free up stream writer resources
                    foreach (WritersCollection writerContainer in writersHash.Values)
                    {
                        writerContainer.DataWriter.Close();
                        writerContainer.MetaDataWriter.Close();
                    }

                    bufferNDat.Close();
                    bufferEXEP.Close();
                }

                LoggingManager.Debug("Finished splitting file.");
            }
            else
            {
                LoggingManager.LogGalveVoBusinessError(string.Format("Error: Couldn't find the source file: {0}", VendorFileName));
            }

            return splitFileNames;
        }

        private void AddDataLine(string[] fields, StreamWriter dataWriter)
        {
            List<string> fieldsToAdd = new List<string>();
            // The first 17 fields are the fixed columns that match AddStandardFieldsToMetaBuffer.
            // After those, the fields alternate as name and value, starting at index 17, so only
            // the values at even indexes are written. A row with fewer than 17 fields throws.
            for (int i = 0; i < 17; i++)
            {
                fieldsToAdd.Add(fields[i]);
            }

            for (int i = 18; i < fields.Length; i += 2)
            {
                fieldsToAdd.Add(fields[i]);
            }

            string dataToWrite = string.Join("|", fieldsToAdd.ToArray());
            dataWriter.WriteLine(dataToWrite);
        }

        private static void AddFieldsToMetaBuffer(string[] fields, StreamWriter bufferMETA)
        {
            AddStandardFieldsToMetaBuffer(bufferMETA);

            // Field names sit at the odd indexes from 17 onward, pairing with the values written
            // by AddDataLine.
            for (int i = 17; i < fields.Length; i += 2)
            {
                bufferMETA.WriteLine(fields[i]);
            }
        }

        private static void AddStandardFieldsToMetaBuffer(StreamWriter bufferMETA)
        {
            //these fields are full of duplicate columns, because of this mapping is done manually
            bufferMETA.WriteLine("IDENTIFIER");
            bufferMETA.WriteLine("BLOOMBERG_COMPANY_ID");
            bufferMETA.WriteLine("BLOOMBERG_SECURITY_CODE");
            bufferMETA.WriteLine("RCODE");
            bufferMETA.WriteLine("ACTION_ID");
            bufferMETA.WriteLine("MNEMONIC");
            bufferMETA.WriteLine("FLAG");
            bufferMETA.WriteLine("COMPANY_NAME");
            bufferMETA.WriteLine("SECID_TYPE");
            bufferMETA.WriteLine("SECID");
            bufferMETA.WriteLine("CURRENCY");
            bufferMETA.WriteLine("MARKET_SECTOR_DESCRIPTION");
            bufferMETA.WriteLine("BLOOMBERG_UNIQUE_ID");
            bufferMETA.WriteLine("ANN_DATE");
            bufferMETA.WriteLine("EFF_DATE");
            bufferMETA.WriteLine("AMD_DATE");
            // NFIELDS is listed as the 17th fixed column. It counts the name/value pairs that
            // follow, which are written without their names.
            bufferMETA.WriteLine("NFIELDS");//NFIELDS represents the amount of pairs of fields and these are to be skipped while writing to the meta file
        }

        private int GetSectionStatus(bool fileSectionActive,
                                     bool fieldsSectionActive,
                                     bool dataSectionActive,
                                     bool sectionStartRow,
                                     bool sectionEndRow)
        {
            // Concatenating the bits as text and parsing base 2 gives values from 0 to 31. For
            // example, true, false, true, false, false gives "10100", which is 20.
            string result = string.Empty;

            if (fileSectionActive)
                result = result + '1';
            else
                result = result + '0';

            if (fieldsSectionActive)
                result = result + '1';
            else
                result = result + '0';

            if (dataSectionActive)
                result = result + '1';
            else
                result = result + '0';

            if (sectionStartRow)
                result = result + '1';
            else
                result = result + '0';

            if (sectionEndRow)
                result = result + '1';
            else
                result = result + '0';

            return Convert.ToInt32(result, 2);
        }

        #endregion

        internal class WritersCollection
        {
            internal StreamWriter DataWriter;
            internal StreamWriter MetaDataWriter;

            internal WritersCollection(string dataFileName, string metaFileName)
            {
                this.DataWriter = new StreamWriter(dataFileName, false);
                this.MetaDataWriter = new StreamWriter(metaFileName, false);
            }
        }

        /// <summary>
        /// This is instance state, so each GetActions object should split only one file.
        /// </summary>
        private Dictionary<string, WritersCollection> writersHash = new Dictionary<string, WritersCollection>();
    }
}
