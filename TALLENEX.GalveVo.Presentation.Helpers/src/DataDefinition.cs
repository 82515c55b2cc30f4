using System;
using System.Data;
using System.Data.SqlClient;

namespace TALLENEX.GalveVo.Presentation.Helpers
{
    /// <summary>
    /// A stored data definition: the data source (table) and the data source group (schema) it
    /// belongs to.
    /// </summary>
    public class DataDefinition
    {
        public int ID { get; set; }
        public string DataSourceGroup { get; set; }
        public string DataSource { get; set; }
    }

    /// <summary>
    /// Reads stored data definitions from adm.data_definition.
    /// </summary>
    public class DataDefinitionAdmin
    {
        private string connectionString;

        public DataDefinitionAdmin(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no definition is stored under the id.
        /// </summary>
        public DataDefinition GetDataDefinitionById(int id)
        {
            string sql = "SELECT data_definition_id, data_source_group, data_source " +
                "FROM adm.data_definition " +
                "WHERE data_definition_id = @id";

            using (SqlConnection dbConnection = new SqlConnection(connectionString))
            {
                dbConnection.Open();
                using (SqlCommand cmd = new SqlCommand(sql, dbConnection))
                {
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                            return null;

                        DataDefinition dd = new DataDefinition();
                        dd.ID = reader.GetInt32(0);
                        dd.DataSourceGroup = reader.IsDBNull(1) ? null : reader.GetString(1);
                        dd.DataSource = reader.IsDBNull(2) ? null : reader.GetString(2);
                        return dd;
                    }
                }
            }
        }
    }
}
