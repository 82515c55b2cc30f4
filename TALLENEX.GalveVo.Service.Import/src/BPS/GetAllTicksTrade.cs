using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using TALLENEX.GalveVo.Framework;
using TALLENEX.GalveVo.Utilities.DDL;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    /// <summary>
    /// Splits one trade tick response. It uses the same six-bit routing as the bid/ask split and
    /// differs only in the metadata column list.
    /// </summary>
    public class GetAllTicksTrade : BPS
    {

        public GetAllTicksTrade(string vendorFileName, Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties) { }

        /// <summary>
        /// Separates the BPS file into four different specially formatted flat files 
        /// namely, Data, Metadata, Exceptions, & NonData
        /// </summary>
        /// <param name="dataDelimiter">delimiter of the fields in a data row</param>
        /// <returns>the names of the split files</returns>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {
            List<BBSplitFileNames> splitFileNamesList = new List<BBSplitFileNames>(); //to store file names
            bool sectionStartRow = false;
            bool sectionEndRow = false;
            LoggingManager.Debug("Starting to split file.");

            var sourcefile = new FileInfo(VendorFileName);
            if (sourcefile.Exists)
            {
                string inputLine = null;
                int sectionStatus = 0;

                Regex commentRow = new Regex("^#");

                bool fileSectionActive = false;
                Regex sectionStartRow_FILE = new Regex("^START-OF-FILE");
                Regex sectionEndRow_FILE = new Regex("^END-OF-FILE");

                bool FieldsSectionActive = false;
                Regex sectionStartRow_FIELDS = new Regex("^START-OF-FIELDS");
                Regex sectionEndRow_FIELDS = new Regex("^END-OF-FIELDS");

                bool dataSectionActive = false;
                Regex sectionStartRow_DATA = new Regex("^START-OF-DATA");
                Regex sectionEndRow_DATA = new Regex("^END-OF-DATA");

                bool securitySectionActive = false;
                Regex sectionStartRow_SECURITY = new Regex("^START SECURITY");
                Regex sectionEndRow_SECURITY = new Regex("^END SECURITY");

                BBSplitFileNames outputFileName = CreateFileNames();
                splitFileNamesList.Add(outputFileName);
                // The output files are opened with append set to false, so earlier output under
                // the same names is replaced.
                StreamWriter bufferDATA = new StreamWriter(outputFileName.DataFileName, false);
                StreamWriter bufferMETA = new StreamWriter(outputFileName.MetaFileName, false);
                StreamWriter bufferNDAT = new StreamWriter(outputFileName.NDatFileName, false);
                StreamWriter bufferEXEP = new StreamWriter(outputFileName.ExepFileName, false);

                //write column headers/field names of the metadata into the meta file
                bufferMETA.WriteLine("Identifier");
                bufferMETA.WriteLine("MonthDay");
                bufferMETA.WriteLine("Time");
                bufferMETA.WriteLine("Price");
                bufferMETA.WriteLine("Volume");
                bufferMETA.WriteLine("TickCode");
                bufferMETA.WriteLine("ConditionCode");

                //the file is sequential so the next record is always following its prior
                //this sequential accessing to the records is much faster than any other method
                //since no need to store all the records before it can start doing the operations.
                //need to read a newline and not any different character.
                using (StreamReader reader = sourcefile.OpenText())
                {
                    inputLine = reader.ReadLine();

                    while (inputLine != null)
                    {
                        // Rows are trimmed first, so leading whitespace does not hide a section
                        // marker.
                        inputLine = inputLine.Trim();
                        // The start and end flags apply only to the current row, so they are
                        // cleared for every line. The section-active flags persist across rows.
                        sectionStatus = 0;
                        sectionStartRow = false;
                        sectionEndRow = false;

                        // Blank lines and '#' lines are skipped entirely and appear in none of the
                        // output files.
                        if (!string.IsNullOrEmpty(inputLine) && !commentRow.IsMatch(inputLine))
                        {
                            //check if we are in the FILE section
                            if (sectionStartRow_FILE.IsMatch(inputLine))
                            {
                                fileSectionActive = true;
                                sectionStartRow = true;
                            }

                            //check if we are in the FIELDS section
                            if (sectionStartRow_FIELDS.IsMatch(inputLine))
                            {
                                FieldsSectionActive = true;
                                sectionStartRow = true;
                            }

                            //check if we are in the DATA section
                            if (sectionStartRow_DATA.IsMatch(inputLine))
                            {
                                dataSectionActive = true;
                                sectionStartRow = true;
                            }

                            //check if we are in the SECURITY section
                            if (sectionStartRow_SECURITY.IsMatch(inputLine))
                            {
                                securitySectionActive = true;
                                sectionStartRow = true;
                            }

                            //check if we are in the END OF FILE section
                            if (sectionEndRow_FILE.IsMatch(inputLine))
                            {
                                sectionEndRow = true;
                                ;
                            }

                            //check if we are in the END OF FIELDS section
                            if (sectionEndRow_FIELDS.IsMatch(inputLine))
                            {
                                sectionEndRow = true;
                                ;
                            }

                            //check if we are in the END OF DATA section
                            if (sectionEndRow_DATA.IsMatch(inputLine))
                            {
                                sectionEndRow = true;
                                ;
                            }
                            //check if we are in the END OF SECURITY section
                            if (sectionEndRow_SECURITY.IsMatch(inputLine))
                            {
                                sectionEndRow = true;
                            }


                            // Bit weights are FILE 32, FIELDS 16, DATA 8, SECURITY 4, start 2 and
                            // end 1. For example, START-OF-DATA inside the file gives 32+8+2 = 42.
                            sectionStatus = getSectionStatus(fileSectionActive, FieldsSectionActive, dataSectionActive, securitySectionActive, sectionStartRow, sectionEndRow);
                            //based on the section status of the row we decide where to put 
                            switch (sectionStatus)
                            {
                                // 32 is a plain row in the FILE section outside FIELDS and DATA.
                                case 32:
                                    // NDAT section
                                    bufferNDAT.WriteLine(inputLine);
                                    break;
                                // 40 and 44 are data rows outside and inside a security block.
                                // Trailing delimiters are removed before the row is written.
                                case 40:
                                    // data section
                                    inputLine = inputLine.TrimEnd(dataDelimiter);
                                    bufferDATA.WriteLine(inputLine);
                                    break;
                                case 44:
                                    // data section
                                    inputLine = inputLine.TrimEnd(dataDelimiter);
                                    bufferDATA.WriteLine(inputLine);
                                    break;
                                //these rows are not written anywhere
                                case 0:
                                case 33:
                                case 34:
                                case 41:
                                case 42:
                                case 45:
                                case 46:
                                case 48:
                                case 49:
                                case 50:
                                    break;
                                //if there was no section assigned then write it to exceptions
                                case 35:
                                case 36:
                                case 37:
                                case 38:
                                case 39:
                                case 43:
                                case 47:
                                default:
                                    bufferEXEP.WriteLine(inputLine);
                                    break;
                            }

                            //after the processing deactivate the section markers
                            if (sectionEndRow_FILE.IsMatch(inputLine))
                            {
                                fileSectionActive = false;
                            }
                            if (sectionEndRow_FIELDS.IsMatch(inputLine))
                            {
                                FieldsSectionActive = false;
                            }
                            if (sectionEndRow_DATA.IsMatch(inputLine))
                            {
                                dataSectionActive = false;
                            }
                            if (sectionEndRow_SECURITY.IsMatch(inputLine))
                            {
                                securitySectionActive = false;
                            }
                        }
                        inputLine = reader.ReadLine();
                    }
                }


                // The writers are closed only on this path, which flushes all four output files.
                bufferDATA.Close();
                bufferMETA.Close();
                bufferNDAT.Close();
                bufferEXEP.Close();

                LoggingManager.Debug("Finished splitting file.");
            }
            else
                LoggingManager.LogGalveVoBusinessError(string.Format("Error: Could not find the source file: {0}", VendorFileName));
            return splitFileNamesList;
        }

        /// <summary>
        /// Returns the six flags as a binary number, with file as the highest bit and end as the
        /// lowest, giving a value from 0 to 63. For example, file, data and security set with no
        /// markers gives "101100", which is 44.
        /// </summary>
        public int getSectionStatus(bool fileSectionActive, bool FieldsSectionActive, bool dataSectionActive, bool securitySectionActive, bool sectionStartRow, bool sectionEndRow)
        {
            string binary = string.Empty;
            int decimalNumber = 0;

            if (fileSectionActive)
                binary += '1';
            else
                binary += '0';

            if (FieldsSectionActive)
                binary += '1';
            else
                binary += '0';

            if (dataSectionActive)
                binary += '1';
            else
                binary += '0';

            if (securitySectionActive)
                binary += '1';
            else
                binary += '0';

            if (sectionStartRow)
                binary += '1';
            else
                binary += '0';

            if (sectionEndRow)
                binary += '1';
            else
                binary += '0';

            decimalNumber = Convert.ToInt32(binary, 2);

            return decimalNumber;
        }
    }
}
