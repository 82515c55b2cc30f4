namespace DevExpress.Xpf.Printing.Service.ConfigSections.Native {
    /// <summary>
    /// Where the service looks for its settings, and the values it uses when none are configured.
    /// </summary>
    public static class ConfigurationDefaultConstants {
        public const string ConfigSectionGroupName = "devExpress";
        /// <summary>
        /// Also the name of the connectionStrings entry used when the section names none.
        /// </summary>
        public const string ConfigSectionName = "printingService";
        /// <summary>
        /// Milliseconds; one hour.
        /// </summary>
        public const int DocumentStoreKeepInterval = 3600000;
        public const string ExportServiceMdbFileName = "ExportService.mdb";
    }
}
