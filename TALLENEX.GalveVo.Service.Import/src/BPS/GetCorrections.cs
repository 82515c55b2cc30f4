using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using TALLENEX.GalveVo.Framework;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.GalveVo.Utilities.DDL;
using TALLENEX.GalveVo.Utilities.Logging.Manager;

namespace TALLENEX.GalveVo.Service.Import.BPS
{
    /// <summary>
    /// Splits a corrections response using five-bit routing. Data rows whose fourth field is
    /// exactly "300" are left out of the data file.
    /// </summary>
    class GetCorrections : BPS
    {

        public GetCorrections(string vendorFileName, Dictionary<string, string> fileProperties)
            : base(vendorFileName, fileProperties) { }

        /// <summary>
        /// Separates the BPS file into four different specially formatted flat files 
        /// namely, Data, Metadata, Exceptions, & NonData
        /// </summary>
        /// <param name="dataDelimiter">delimiter of the fields in a data row</param>
        /// <returns>the names of the split files</returns>
        public override List<BBSplitFileNames> SplitTo2D(char dataDelimiter)
        {
            List<BBSplitFileNames> splitFileNamesList = new List<BBSplitFileNames>();//to store file names

            bool sectionStartRow = false;
            bool sectionEndRow = false;
            var sourcefile = new FileInfo(VendorFileName);
            LoggingManager.Debug("Starting to split file.");

            if (sourcefile.Exists)
            {
                string inputLine = string.Empty;
                int sectionStatus = 0;

                Regex commentRow = new Regex("^#");

                bool fileSectionActive = false; //set the start of file/end of file section between which is the data from the file that should be written to bufferNDAT
                Regex sectionStartRow_FILE = new Regex("^START-OF-FILE");
                Regex sectionEndRow_FILE = new Regex("^END-OF-FILE");

                bool FieldsSectionActive = false; //set the start of FIELDS, end of FIELDS section between which is the data from the file that should be written to the metadata
                Regex sectionStartRow_FIELDS = new Regex("^START-OF-FIELDS");
                Regex sectionEndRow_FIELDS = new Regex("^END-OF-FIELDS");

                bool dataSectionActive = false; //set the START-OF-DATA, END-OF-DATA section between which is the data from the file that should be written to the actual data
                Regex sectionStartRow_DATA = new Regex("^START-OF-DATA");
                Regex sectionEndRow_DATA = new Regex("^END-OF-DATA");

                BBSplitFileNames outputFileName = CreateFileNames();
                splitFileNamesList.Add(outputFileName);
                // The four output files are opened with append set to false, which replaces
                // earlier contents.
                StreamWriter bufferDATA = new StreamWriter(outputFileName.DataFileName, false);
                StreamWriter bufferMETA = new StreamWriter(outputFileName.MetaFileName, false);
                StreamWriter bufferNDAT = new StreamWriter(outputFileName.NDatFileName, false);
                StreamWriter bufferEXEP = new StreamWriter(outputFileName.ExepFileName, false);

                //write column headers/field names of the metadata into the meta file
                bufferMETA.WriteLine("IDENTIFIER");
                bufferMETA.WriteLine("ID_BB_COMPANY");
                bufferMETA.WriteLine("ID_BB_SECURITY");
                bufferMETA.WriteLine("PRICE_TYPE");
                bufferMETA.WriteLine("OLD_VALUE");
                bufferMETA.WriteLine("OLD_DATE");
                bufferMETA.WriteLine("NEW_VALUE");
                bufferMETA.WriteLine("NEW_DATE");
                bufferMETA.WriteLine("NEW_TIME");
                bufferMETA.WriteLine("EXCH");
                bufferMETA.WriteLine("PRICING_SOURCE");
                bufferMETA.WriteLine("RCODE");
                bufferMETA.WriteLine("CURRENCY");
                bufferMETA.WriteLine("NFIELDS");

                //the file is sequential so the next record is always following its prior
                //this sequential accessing to the records is much faster than any other method
                //since no need to store all the records before it can start doing the operations.
                //need to read a newline and not any different character.
                using (StreamReader reader = sourcefile.OpenText())
                {
                    inputLine = reader.ReadLine();

                    while (inputLine != null)
                    {
                        // Rows are trimmed before any check, so whitespace does not affect marker
                        // detection.
                        inputLine = inputLine.Trim();
                        sectionStatus = 0;
                        sectionStartRow = false;
                        sectionEndRow = false;

                        // Blank and '#' lines are dropped without being written anywhere.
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

                            //check if we are in the END OF FILE section
                            if (sectionEndRow_FILE.IsMatch(inputLine))
                            {
                                sectionEndRow = true;;
                            }

                            //check if we are in the END OF FIELDS section
                            if (sectionEndRow_FIELDS.IsMatch(inputLine))
                            {
                                sectionEndRow = true;;
                            }

                            //check if we are in the END OF DATA section
                            if (sectionEndRow_DATA.IsMatch(inputLine))
                            {
                                sectionEndRow = true;;
                            }


                            // Bit weights are FILE 16, FIELDS 8, DATA 4, start 2 and end 1. For
                            // example, START-OF-FIELDS inside the file is 16+8+2 = 26.
                            sectionStatus = GetSectionStatus(fileSectionActive, FieldsSectionActive, dataSectionActive, sectionStartRow, sectionEndRow);
                            //based on the section status of the row we decide where to put 
                            switch (sectionStatus)
                            {
                                // Rows outside every section are written to exceptions.
                                case 0:
                                    // rows outside of any section
                                    bufferEXEP.WriteLine(inputLine);
                                    break;
                                case 16:
                                    bufferNDAT.WriteLine(inputLine);
                                    break;
                                case 24:
                                    //write into metadata so it can be recordset later
                                    bufferMETA.WriteLine(inputLine);
                                    break;
                                // The row is split on the delimiter to test the fourth field. A
                                // data row with fewer than four fields makes the indexing throw.
                                case 20:
                                    if (IsChange(inputLine, dataDelimiter))
                                        WriteDataLine(dataDelimiter, inputLine, bufferDATA);
                                    break;
                                //these rows are not written anywhere
                                case 17:
                                case 18:
                                case 21:
                                case 22:
                                case 25:
                                case 26:
                                    break;
                                //if there was no section assigned then write it to exceptions                                    
                                case 19:
                                case 23:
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
                        }
                        inputLine = reader.ReadLine();
                    }

                    // The writers are closed inside the reader block, which flushes all output
                    // before the method returns.
                    bufferDATA.Close();
                    bufferMETA.Close();
                    bufferNDAT.Close();
                    bufferEXEP.Close();

                    LoggingManager.Debug("Finished splitting file.");
                }
            }
            else
                LoggingManager.LogGalveVoBusinessError(string.Format("Error: Could not find the source file: {0}", VendorFileName));
            return splitFileNamesList;

        }

        /// <summary>
        /// Trims whitespace and then trailing delimiters. For example, with '|' as the delimiter,
        /// "A|B||" is written as "A|B".
        /// </summary>
        private static void WriteDataLine(char dataDelimiter, string inputLine, StreamWriter bufferDATA)
        {
            string cleanLine = inputLine.Trim().TrimEnd(dataDelimiter);
            bufferDATA.WriteLine(cleanLine);
        }

        // a row is kept unless its fourth field is "300"
        private bool IsChange(string inputLine, char dataDelimiter)
        {
            // Field index 3 is the fourth field. The comparison is an exact, case-sensitive string
            // match, so " 300" or "0300" counts as a change.
            string[] FieldList = inputLine.Split(dataDelimiter);
            return (FieldList[3] != "300");
        }

        /// <summary>
        /// Builds a five-bit value from 0 to 31 from file, fields, data, start and end, with file
        /// as the highest bit. For example, a data row inside the file gives "10100", which is 20.
        /// </summary>
        public int GetSectionStatus(bool fileSectionActive, bool FieldsSectionActive, bool dataSectionActive, bool sectionStartRow, bool sectionEndRow)
        {
            string binary = string.Empty;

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

            if (sectionStartRow)
                binary += '1';
            else
                binary += '0';

            if (sectionEndRow)
                binary += '1';
            else
                binary += '0';

            return Convert.ToInt32(binary, 2);
        }

    }
}
