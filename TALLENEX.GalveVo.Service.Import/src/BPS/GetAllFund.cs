using System;
using System.Collections.Generic;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Text.RegularExpressions;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    /// <summary>    
    /// The GetAllFund program returns fundamental data for a specified set of securities.
    /// This program will return all data fields for a given security regardless of which fields
    /// are populated until Bloomberg changes how the data is returned or broken out.
    /// Example:
    /// Given a range of periods and the ticker IBM US Equity, this program will return a row containing
    /// all fundamentals of 
    /// IBM US Equity
    /// 01/01/07 - 03/31/07
    /// Note: Some fundamentals on the &apos;Balance Sheet&apos; are snapshots still describe
    /// as of the end of the index date
    /// </summary>
    public class GetAllFund : BPS
    {
        #region Constructors

        public GetAllFund(string vendorFileName,
                          Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties)
        {
        }

        #endregion

        #region BPS

        /// <summary>
        /// File Format
        ///     SECTION_1: This section appears before each data record and is written with the START-OF-FILE tag
        ///     SECTION_2: This section appears before each security fields and is written with the beginning START-OF-FIELDS:
        ///     SECTION_3: This section appears before each data record. It contains all field values, and is written with the beginning START-OF-DATA tag.
        ///     SECTION_4: Each file ends with a new line containing END-OF-FILE.
        /// Section two are going to be spilt the field value associated with section two are going to loaded in all the fields row that start with the following section tags START-OF-FIELDS
        /// Section 3 the field value associated with section three are going to loaded in all the fields row that start with the following section tags START-OF-DATA
        /// </summary>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {
            //construct varaibles
            List<BBSplitFileNames> splitFileNames = new List<BBSplitFileNames>();
            bool sectionStartRow = false;
            bool sectionEndRow = false;

            FileInfo file = new FileInfo(this.VendorFileName);

            LoggingManager.Debug("Starting to split file.");

            if (file.Exists)
            {
                //local vars
                string line = string.Empty;
                int SectionFlags = 0;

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

                //Definition of files
                BBSplitFileNames fileNames = this.CreateFileNames();
                splitFileNames.Add(fileNames);

                // These writers are not protected by try/finally, so an exception while reading
                // leaves the files open.
                StreamWriter dataLine = new StreamWriter(fileNames.DataFileName, false);
                StreamWriter metaLine = new StreamWriter(fileNames.MetaFileName, false);
                StreamWriter dupLine = new StreamWriter(fileNames.NDatFileName, false);
                StreamWriter exedataLine = new StreamWriter(fileNames.ExepFileName, false);

                // The fixed columns come first, so every data line must begin with these 17 values
                // in this order.
                AddStandardFieldsToMetaBuffer(metaLine);

                using (StreamReader reader = file.OpenText())
                {
                    //going it line by line
                    line = reader.ReadLine();

                    while (line != null)
                    {
                        //anti_trim data
                        line = line.Trim();
                        SectionFlags = 0;
                        sectionStartRow = false;
                        sectionEndRow = false;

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
                                sectionEndRow = true;
                            }

                            if (eFieldsSection.IsMatch(line))
                            {
                                sectionEndRow = true;
                            }

                            if (eDataSection.IsMatch(line))
                            {
                                sectionEndRow = true;
                            }

                            // The flag bits use the same layout as in GetActions. 24 is file plus
                            // fields, and 20 is file plus data.
                            SectionFlags = getSectionStatus(bStartFileSection, bStartFieldsSection, bStartDataSection, sectionStartRow, sectionEndRow);

                            switch (SectionFlags)
                            {
                                case 0:
                                    //comments under the file - particularly duplicates
                                    exedataLine.WriteLine(line);
                                    break;
                                case 16:
                                    dupLine.WriteLine(line);
                                    break;
                                case 24:
                                    metaLine.WriteLine(line);
                                    break;
                                case 20:
                                    // A trailing delimiter is removed so that a data line does not
                                    // end in an empty extra column.
                                    line = line.Trim().TrimEnd(dataDelimiter);
                                    dataLine.WriteLine(line);
                                    break;
                                case 17:
                                case 18:
                                case 21:
                                case 22:
                                // 25 and 26 are the end and start marker rows inside the fields
                                // section, and they are not written.
                                case 25:
                                case 26:
                                    break;
                                default:
                                    exedataLine.WriteLine(line);
                                    break;
                            }
                            //Apply Exception Delimiting rule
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

                    //Free up stream writer resources
                    dataLine.Close();
                    metaLine.Close();
                    dupLine.Close();
                    exedataLine.Close();

                    LoggingManager.Debug("Finished splitting file.");
                }
            }
            else
            {
                LoggingManager.LogGalveVoBusinessError(string.Format("Error: Couldn't find the source file: {0}", VendorFileName));
            }

            return splitFileNames;
        }

        public int getSectionStatus(bool fileSectionActive,
                                    bool FieldsSectionActive,
                                    bool dataSectionActive,
                                    bool sectionStartRow,
                                    bool sectionEndRow)
        {
            string result = string.Empty;
            int returnVal = 0;

            if (fileSectionActive)
                result = result + '1';
            else
                result = result + '0';

            if (FieldsSectionActive)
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

            returnVal = Convert.ToInt32(result, 2);

            return returnVal;
        }

        private static void AddStandardFieldsToMetaBuffer(StreamWriter bufferMETA)
        {
            //these fields are full of duplicate columns, because of this maping is done manually
            bufferMETA.WriteLine("INTERNAL_BLOOMBERG_DESCRIPTION");
            bufferMETA.WriteLine("RCODE");
            bufferMETA.WriteLine("NFIELDS");
            bufferMETA.WriteLine("AS_OF_DATE");
            bufferMETA.WriteLine("ANNOUNCE_DATE");
            bufferMETA.WriteLine("FISCAL_YEAR");
            bufferMETA.WriteLine("FISCAL_PERIOD");
            bufferMETA.WriteLine("BLOOMBERG_UNIQUE_ID");
            bufferMETA.WriteLine("BLOOMBERG_COMPANY_ID");
            bufferMETA.WriteLine("BLOOMBERG_SECURITY_ID");
            bufferMETA.WriteLine("COUNTRY_CODE");
            bufferMETA.WriteLine("CURRENCY_ISO_CODE");
            bufferMETA.WriteLine("INTERNAL_BLOOMBERG_CODE");
            // This column name appears twice. The meta file relies on position, so both lines are
            // needed to keep the later columns aligned.
            bufferMETA.WriteLine("INTERNAL_BLOOMBERG_CODE");
            bufferMETA.WriteLine("INDICATOR_FOR_CONSOLIDATED_OR_UNCONSOLIDATED");
            bufferMETA.WriteLine("ENTRY_DATE");
            bufferMETA.WriteLine("LAST_UPDATE_DATE");
        }

        #endregion
    }
}
