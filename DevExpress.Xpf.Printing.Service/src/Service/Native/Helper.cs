/*
 * Static helpers shared by the printing service, covering export options, exporting a document,
 * ids and list conversion. Three lookup tables are built lazily on first use. The first maps an
 * export format to its options type, the second maps an options type to its file extension,
 * content type and export call, and the third maps an image format to its extension and content
 * type. DeserializeExportOptions uses the first table to turn a client's format and bytes into an
 * options object. ExportDocument then uses the other two to run the export and report how the
 * output should be named and served.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;
using System.ServiceModel;
using DevExpress.Utils.Serializing;
using DevExpress.Xpf.Printing.Service.DataContracts;
using DevExpress.Xpf.Printing.Service.Native.DAL;
using DevExpress.Xpo;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Printing.Service.Native {
    static class Helper {
        internal const string VersionHeaderName = "VersionHeader";

        #region Serializer
        /// <summary>
        /// Shared XML serializer instance, created on first access through Serializer and reused
        /// afterwards.
        /// </summary>
        static XtraSerializer serializer;

        internal static XtraSerializer Serializer {
            get {
                if(serializer == null)
                    serializer = new XmlXtraSerializer();
                return serializer;
            }
        }
        #endregion

        #region ExportFormatAndOptions
        /// <summary>
        /// Each lazily built table has its own lock object, so building one table never waits on
        /// another.
        /// </summary>
        static readonly object exportFormatAndOptionsSyncRoot = new object();
        static Dictionary<ExportFormat, Type> exportFormatAndOptions;

        public static Dictionary<ExportFormat, Type> ExportFormatAndOptions {
            get {
                // The null check runs inside the lock, so only one caller fills the table and
                // later callers get the finished instance.
                lock(exportFormatAndOptionsSyncRoot) {
                    if(exportFormatAndOptions == null) {
                        exportFormatAndOptions = new Dictionary<ExportFormat, Type>(10);
                        exportFormatAndOptions.Add(ExportFormat.Csv, typeof(CsvExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Html, typeof(HtmlExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Image, typeof(ImageExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Mht, typeof(MhtExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Rtf, typeof(RtfExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Text, typeof(TextExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Xls, typeof(XlsExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Xlsx, typeof(XlsxExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Xps, typeof(XpsExportOptions));
                        exportFormatAndOptions.Add(ExportFormat.Pdf, typeof(PdfExportOptions));
                    }
                }
                return exportFormatAndOptions;
            }
        }
        #endregion

        #region ImageExtentionsAndContentTypes
        static readonly object imageExtentionsAndContentTypesSyncRoot = new object();
        static Dictionary<ImageFormat, KeyValuePair<string, string>> imageExtentionsAndContentTypes;

        /// <summary>
        /// Maps each image format to a pair of values: the file extension in Key and the content
        /// type in Value. MemoryBmp shares the Bmp pair, so both report "bmp".
        /// </summary>
        static Dictionary<ImageFormat, KeyValuePair<string, string>> ImageExtentionsAndContentTypes {
            get {
                lock(imageExtentionsAndContentTypesSyncRoot) {
                    if(imageExtentionsAndContentTypes == null) {
                        imageExtentionsAndContentTypes = new Dictionary<ImageFormat, KeyValuePair<string, string>>(9);
                        var kvBmp = new KeyValuePair<string, string>("bmp", "image/bmp");
                        imageExtentionsAndContentTypes.Add(ImageFormat.Bmp, kvBmp);
                        imageExtentionsAndContentTypes.Add(ImageFormat.MemoryBmp, kvBmp);
                        imageExtentionsAndContentTypes.Add(ImageFormat.Emf, new KeyValuePair<string, string>("emf", "image/emf"));
                        imageExtentionsAndContentTypes.Add(ImageFormat.Exif, new KeyValuePair<string, string>("exif", "image/exif"));
                        imageExtentionsAndContentTypes.Add(ImageFormat.Gif, new KeyValuePair<string, string>("gif", "image/gif"));
                        imageExtentionsAndContentTypes.Add(ImageFormat.Jpeg, new KeyValuePair<string, string>("jpg", "image/jpeg"));
                        imageExtentionsAndContentTypes.Add(ImageFormat.Png, new KeyValuePair<string, string>("png", "image/png"));
                        imageExtentionsAndContentTypes.Add(ImageFormat.Tiff, new KeyValuePair<string, string>("tiff", "image/tiff"));
                        imageExtentionsAndContentTypes.Add(ImageFormat.Wmf, new KeyValuePair<string, string>("wmf", "application/x-msmetafile"));
                    }
                }
                return imageExtentionsAndContentTypes;
            }
        }
        #endregion

        #region ExportInfos
        static readonly object exportOptionsInfosSyncRoot = new object();
        static Dictionary<Type, ExportOptionsInfo> exportOptionsInfos;

        static Dictionary<Type, ExportOptionsInfo> ExportOptionsInfos {
            get {
                lock(exportOptionsInfosSyncRoot) {
                    if(exportOptionsInfos == null) {
                        exportOptionsInfos = new Dictionary<Type, ExportOptionsInfo>(10);
                        // Each entry stores an extension, a content type and a delegate that casts
                        // the options back to their concrete type and calls the matching
                        // PrintingSystemBase export method.
                        exportOptionsInfos.Add(typeof(CsvExportOptions), new ExportOptionsInfo("csv", "text/csv", (ps, stream, eo) => ps.ExportToCsv(stream, (CsvExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(HtmlExportOptions), new ExportOptionsInfo("html", "text/html", (ps, stream, eo) => ps.ExportToHtml(stream, (HtmlExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(XpsExportOptions), new ExportOptionsInfo("xps", "application/vnd.ms-xpsdocument", (ps, stream, eo) => ps.ExportToXps(stream, (XpsExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(MhtExportOptions), new ExportOptionsInfo("mht", "message/rfc822", (ps, stream, eo) => ps.ExportToMht(stream, (MhtExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(PdfExportOptions), new ExportOptionsInfo("pdf", "application/pdf", (ps, stream, eo) => ps.ExportToPdf(stream, (PdfExportOptions)eo)));
                        // Image options get no extension or content type here, because both depend
                        // on the chosen image format. ExportDocument resolves them from
                        // ImageExtentionsAndContentTypes instead.
                        exportOptionsInfos.Add(typeof(ImageExportOptions), new ExportOptionsInfo((ps, stream, eo) => ps.ExportToImage(stream, (ImageExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(RtfExportOptions), new ExportOptionsInfo("rtf", "application/rtf", (ps, stream, eo) => ps.ExportToRtf(stream, (RtfExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(TextExportOptions), new ExportOptionsInfo("txt", "text/plain", (ps, stream, eo) => ps.ExportToText(stream, (TextExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(XlsxExportOptions), new ExportOptionsInfo("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", (ps, stream, eo) => ps.ExportToXlsx(stream, (XlsxExportOptions)eo)));
                        exportOptionsInfos.Add(typeof(XlsExportOptions), new ExportOptionsInfo("xls", "application/excel", (ps, stream, eo) => ps.ExportToXls(stream, (XlsExportOptions)eo)));
                    }
                }
                return exportOptionsInfos;
            }
        }
        #endregion

        /// <summary>
        /// The "N" format gives 32 hexadecimal digits with no hyphens or braces, so the result can
        /// be used as a document or export key.
        /// </summary>
        public static string GenerateRandomId() {
            return Guid.NewGuid().ToString("N");
        }
        /// <summary>
        /// Copies the contained kinds into a new array that has the same count and order as the
        /// list. The array is fixed-size, so callers cannot add to or remove from the result.
        /// </summary>
        public static IList<ExportOptionKind> ToClient(this IList<ExportOptionKindContainer> list) {
            var array = new ExportOptionKind[list.Count];
            int index = 0;
            foreach(ExportOptionKindContainer item in list) {
                array[index++] = item.ExportOptionKind;
            }
            return array;
        }
        /// <summary>
        /// Wraps each kind in a new persistent container bound to the given session. The containers
        /// are built eagerly into a list rather than yielded lazily.
        /// </summary>
        public static IEnumerable<ExportOptionKindContainer> ToGeneric(this IEnumerable<ExportOptionKind> list, Session session) {
            var generic = new List<ExportOptionKindContainer>();
            foreach(ExportOptionKind item in list) {
                generic.Add(new ExportOptionKindContainer(session) { ExportOptionKind = item });
            }
            return generic;
        }
        /// <summary>
        /// Replaces the list's contents with the items. Any previous entries are removed first, so
        /// an empty sequence leaves the list empty.
        /// </summary>
        public static void Assign<T>(this IList<T> list, IEnumerable<T> items) {
            list.Clear();
            foreach(T i in items)
                list.Add(i);
        }
        /// <summary>
        /// Replaces the contents of a list of boxed persistent objects. For each value it calls
        /// create to make a new box, sets the box's Value and appends it, so the list order follows
        /// the source order.
        /// </summary>
        public static void Assign<T, V>(this IList<T> boxedPersistentList, IEnumerable<V> list, Func<T> create) where T : BoxedXPObject<V> {
            boxedPersistentList.Clear();
            foreach(V item in list) {
                var boxed = create();
                boxed.Value = item;
                boxedPersistentList.Add(boxed);
            }
        }
        /// <summary>
        /// Builds an options object of the type registered for the format. An unregistered format
        /// falls back to PdfExportOptions. When bytes are given, they are deserialized into that
        /// instance under the ExportOptions type name as the root.
        /// </summary>
        public static ExportOptionsBase DeserializeExportOptions(this ExportFormat format, byte[] serializedExportOptions) {
            ExportOptionsBase exportOptions = null;
            Type exportOptionsType = null;
            if(ExportFormatAndOptions.TryGetValue(format, out exportOptionsType))
                exportOptions = (ExportOptionsBase)Activator.CreateInstance(exportOptionsType);
            else
                exportOptions = new PdfExportOptions();
            // When the bytes are null or empty, the newly created options keep their default
            // values.
            if(serializedExportOptions != null && serializedExportOptions.Length > 0) {
                using(var serializedStream = new MemoryStream(serializedExportOptions)) {
                    try {
                        Serializer.DeserializeObject(exportOptions, serializedStream, typeof(ExportOptions).Name);
                    } catch(Exception fail) {
                        // Any deserialization error is returned to the client as a FaultException
                        // whose message is the full exception text.
                        throw new FaultException(fail.ToString());
                    }
                }
            }
            return exportOptions;
        }

        /// <summary>
        /// Returns a new array of every element not equal to exclude, so all matches are removed.
        /// For example, {1, 2, 1, 3} with exclude 1 gives {2, 3}.
        /// </summary>
        public static T[] Exclude<T>(this IEnumerable<T> list, T exclude) {
            return list.Where(element => !element.Equals(exclude)).ToArray();
        }
        /// <summary>
        /// Looks the exporter up by the exact runtime type of the options, so a derived options
        /// type with no entry of its own finds none. In that case the method returns false and
        /// writes nothing.
        /// </summary>
        public static bool ExportDocument<T>(this PrintingSystemBase printingSystem, Stream stream, T exportOptions, out string fileExt, out string contentType) where T : ExportOptionsBase {
            fileExt = null;
            contentType = null;
            ExportOptionsInfo exportOptionsInfo;
            if(!ExportOptionsInfos.TryGetValue(exportOptions.GetType(), out exportOptionsInfo))
                return false;
            // The export has already been written to the stream at this point. For images, a false
            // result further down only means the extension and content type are unknown.
            exportOptionsInfo.ExportAction(printingSystem, stream, exportOptions);
            var imageExportOptions = exportOptions as ImageExportOptions;
            if(imageExportOptions == null) {
                fileExt = exportOptionsInfo.FileExt;
                contentType = exportOptionsInfo.ContentType;
                return true;
            }
            KeyValuePair<string, string> fileInfo;
            // For image exports, the extension and content type come from the image format. For
            // example, Jpeg gives "jpg" and "image/jpeg".
            var result = ImageExtentionsAndContentTypes.TryGetValue(imageExportOptions.Format, out fileInfo);
            if(result) {
                fileExt = fileInfo.Key;
                contentType = fileInfo.Value;
            }
            return result;
        }
    }
}
