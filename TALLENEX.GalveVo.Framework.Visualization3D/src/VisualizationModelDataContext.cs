/*
 * A LINQ to SQL data context whose DatabaseAttribute names the database ACInvest and whose entity
 * mappings come from attributes on the row classes. Each Table property calls GetTable for one
 * mapped class; queries built on it run only when enumerated, and changes to tracked rows are
 * written by SubmitChanges. The constructor chosen decides the connection and, optionally, the
 * mapping source.
 */
namespace TALLENEX.GalveVo.Framework.Visualization3D
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;


    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name="ACInvest")]
    public class VisualizationModelDataContext : System.Data.Linq.DataContext
    {
        
        /// <summary>
        /// Static, so every instance built without an explicit mapping source reuses the same
        /// attribute metadata instead of reading it again.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Takes its connection string from the assembly's application settings.
        /// </summary>
        public VisualizationModelDataContext() : 
                base(global::TALLENEX.GalveVo.Framework.Visualization3D.Properties.Settings.Default.ACInvestConnectionString1, mappingSource)
        {
        }
        
        public VisualizationModelDataContext(string connection) : 
                base(connection, mappingSource)
        {
        }
        
        public VisualizationModelDataContext(System.Data.IDbConnection connection) : 
                base(connection, mappingSource)
        {
        }
        
        /// <summary>
        /// A caller-supplied mapping source, for example an XmlMappingSource, replaces the shared
        /// attribute-based one for this instance only.
        /// </summary>
        public VisualizationModelDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
                base(connection, mappingSource)
        {
        }
        
        public VisualizationModelDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
                base(connection, mappingSource)
        {
        }
        
        /// <summary>
        /// GetTable runs on each access, but within one context it hands back the same table for a
        /// given row type, so repeated reads share change tracking.
        /// </summary>
        public System.Data.Linq.Table<visualization_value> visualization_values
        {
            get
            {
                return this.GetTable<visualization_value>();
            }
        }
        
        public System.Data.Linq.Table<File_location> File_locations
        {
            get
            {
                return this.GetTable<File_location>();
            }
        }
        
        public System.Data.Linq.Table<visualization_fid> visualization_fids
        {
            get
            {
                return this.GetTable<visualization_fid>();
            }
        }
        
        public System.Data.Linq.Table<_entity> _entities
        {
            get
            {
                return this.GetTable<_entity>();
            }
        }
        
        public System.Data.Linq.Table<visualization> visualizations
        {
            get
            {
                return this.GetTable<visualization>();
            }
        }
        
        public System.Data.Linq.Table<visualization_column> visualization_columns
        {
            get
            {
                return this.GetTable<visualization_column>();
            }
        }
        
        public System.Data.Linq.Table<File_Import_Definition> File_Import_Definitions
        {
            get
            {
                return this.GetTable<File_Import_Definition>();
            }
        }
    }
}
