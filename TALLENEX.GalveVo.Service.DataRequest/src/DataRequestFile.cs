using System;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.DataRequest.Repositories;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.IO;
using System.Net;

namespace TALLENEX.GalveVo.Service.DataRequest
{
    public class DataRequestFile
    {
        private DataRequestFileRepository _dataRequestFileRepository = null;

        public DataRequestFile(SqlConnection connection)
        {
            _dataRequestFileRepository = new DataRequestFileRepository(connection);
        }

        public void Log(string fileName)
        {
            _dataRequestFileRepository.Log(fileName);
        }

        public bool Upload(ImportDataFileFtpLocation connection, string fileName)
        {
            try
            {
                string path = string.Empty;
                if (connection.FtpFolderName.Length > 1)
                {
                    path = string.Format("ftp://{0}/{1}{2}{3}", connection.HostName, connection.FtpFolderName, connection.FtpFolderName.EndsWith("/") ? "" : "/", Path.GetFileName(fileName));
                }
                else
                {
                    path = string.Format("ftp://{0}/{1}", connection.HostName, Path.GetFileName(fileName));
                }


                FtpWebRequest requestFTPUploader = (FtpWebRequest)WebRequest.Create(path);
                requestFTPUploader.Credentials = new NetworkCredential(connection.UserName, connection.Password);
                // Each upload uses its own connection, and binary mode sends the bytes without
                // newline translation.
                requestFTPUploader.KeepAlive = false;
                requestFTPUploader.UseBinary = true;
                requestFTPUploader.Method = "STOR";

                using (BinaryWriter bww = new BinaryWriter(requestFTPUploader.GetRequestStream()))
                {
                    // The entire file is read into memory before it is written to the request
                    // stream.
                    bww.Write(File.ReadAllBytes(fileName));
                    bww.Flush();
                    bww.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as false, including a missing file, rejected
                // credentials or a null folder name.
                LoggingManager.LogGalveVoSystemError(ex);
                return false;
            }
        }
    }
}
