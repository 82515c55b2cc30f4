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
    /// Splits a company response using the same five-bit routing as the calendar split. Data rows
    /// are written directly after trailing delimiters are trimmed.
    /// </summary>
    public class GetCompany : BPS
    {

        public GetCompany(string vendorFileName, Dictionary<string, string> fileProperties)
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



                BBSplitFileNames outputFileName = CreateFileNames();
                splitFileNamesList.Add(outputFileName);
                // Output files are overwritten, not appended, because append is false.
                StreamWriter bufferDATA = new StreamWriter(outputFileName.DataFileName, false);
                StreamWriter bufferMETA = new StreamWriter(outputFileName.MetaFileName, false);
                StreamWriter bufferNDAT = new StreamWriter(outputFileName.NDatFileName, false);
                StreamWriter bufferEXEP = new StreamWriter(outputFileName.ExepFileName, false);

                //write column headers/field names of the metadata into the meta file
                bufferMETA.WriteLine("IDENTIFIER");
                bufferMETA.WriteLine("RCODE");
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
                        // Rows are trimmed before the blank-line, comment and marker checks.
                        inputLine = inputLine.Trim();
                        sectionStatus = 0;
                        sectionStartRow = false;
                        sectionEndRow = false;

                        // Blank and '#' lines are written to no output file.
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


                            // Bit weights are FILE 16, FIELDS 8, DATA 4, start 2 and end 1. For
                            // example, END-OF-DATA inside the file is 16+4+1 = 21.
                            sectionStatus = getSectionStatus(fileSectionActive, FieldsSectionActive, dataSectionActive, sectionStartRow, sectionEndRow);
                            //based on the section status of the row we decide where to put 
                            switch (sectionStatus)
                            {
                                // Rows outside all sections go to exceptions.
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
                                // 20 is a data row. Trailing delimiters are trimmed so empty
                                // trailing fields are not written.
                                case 20:
                                    inputLine = inputLine.TrimEnd(dataDelimiter);
                                    bufferDATA.WriteLine(inputLine);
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
                }

                // The writers are closed only on this path, which flushes the output files.
                bufferDATA.Close();
                bufferMETA.Close();
                bufferNDAT.Close();
                bufferEXEP.Close();
                LoggingManager.Debug("Finished splitting file.");
            }
            else
                LoggingManager.LogGalveVoBusinessError(string.Format("Error: Couldn't find the source file: {0}", VendorFileName));
            return splitFileNamesList;

        }

        /// <summary>
        /// Returns file, fields, data, start and end as a binary value from 0 to 31, with file as
        /// the highest bit. For example, FIELDS active inside the file gives "11000", which is 24.
        /// </summary>
        public int getSectionStatus(bool fileSectionActive, bool FieldsSectionActive, bool dataSectionActive, bool sectionStartRow, bool sectionEndRow)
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
