/*
 * Saves, updates and loads worker metadata across three tables. There is one adm.worker_metadata
 * row per worker, group and subgroup; under it, one attribute row per name; and under each
 * attribute, a value row holding a type name and the value as XML. Values go through
 * DataSerializer, with the assembly-qualified type name stored beside them so GetMetadata can
 * rebuild each object. A null subgroup is turned into an empty string on every write and read, so
 * both sides agree on the key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using TALLENEX.GalveVo.Framework.LogicEngine;

namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    public class WorkerMetadataAdmin
    {
        public WorkerMetadataAdmin(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        public void AddMetadata(Worker worker, WorkerMetadata metadata)
        {
            this.AddMetadata(worker.Id, metadata);
        }

        /// <summary>
        /// The new connection is still closed when passed on, so the overload below opens it, and
        /// with no transaction given it uses its own local transaction.
        /// </summary>
        public void AddMetadata(int workerId, WorkerMetadata metadata)
        {
            using (SqlConnection sqlConnection = new SqlConnection(this.ConnectionString))
                this.AddMetadata(sqlConnection, null, workerId, metadata);
        }

        public void AddMetadata(SqlConnection sqlConnection, SqlTransaction sqlTransaction, Worker worker, WorkerMetadata metadata)
        {
            this.AddMetadata(sqlConnection, sqlTransaction, worker.Id, metadata);
        }

        /// <summary>
        /// Finds or creates the metadata row for the worker, group and subgroup, then inserts one
        /// attribute row and one value row per attribute, all in one transaction. That is the
        /// caller's transaction if given, else a local one committed at the end or rolled back on
        /// failure. A second call for an existing group reuses the metadata row but inserts every
        /// attribute anew, so a repeated name gets a second row.
        /// </summary>
        public void AddMetadata(SqlConnection sqlConnection, SqlTransaction sqlTransaction, int workerId, WorkerMetadata metadata)
        {
            if (sqlConnection.State == ConnectionState.Closed)
                sqlConnection.Open();

            try
            {
                // Stays 0 if the lookup returns no row.
                int metadataId = 0;
                SqlTransaction transaction = null;
                try
                {
                    using (SqlCommand sqlCommand = new SqlCommand(
                    @"
                declare @metadata_id int
                select @metadata_id = metadata_id
                from adm.worker_metadata
                where worker_id = @worker_id
                and [group] = @group
                and sub_group = @sub_group

                if @metadata_id is null
                begin
                    insert into adm.worker_metadata
                    (
                        worker_id,
                        [group],
                        sub_group
                    )
                    values
                    (
                        @worker_id,
                        @group,
                        @sub_group
                    )

                    set @metadata_id = @@identity
                end

                select @metadata_id as metadata_id", sqlConnection))
                {
                    sqlCommand.Transaction = sqlTransaction ?? (transaction = sqlConnection.BeginTransaction("Save Worker Metadata"));
                    sqlCommand.CommandType = CommandType.Text;
                    SqlParameter[] sqlParams = new SqlParameter[3];
                    sqlParams[0] = new SqlParameter("@worker_id", workerId);
                    sqlParams[1] = new SqlParameter("@group", metadata.Group);
                    sqlParams[2] = new SqlParameter("@sub_group", GetSubgroupValue(metadata.Subgroup));
                    sqlCommand.Parameters.AddRange(sqlParams);
                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        if (reader.Read())
                            metadataId = Convert.ToInt32(reader["metadata_id"], CultureInfo.InvariantCulture);
                    }

                    // The same command is reused for the attribute inserts, so it keeps its
                    // connection and transaction. Its parameters are cleared on each pass because
                    // the new text needs a different set.
                    sqlCommand.CommandText =
                    @"declare @attribute_id int
                insert into adm.worker_metadata_attributes
                (
                    metadata_id,
                    attribute_name
                )
                values
                (
                    @metadata_id,
                    @attribute_name
                )

                set @attribute_id = @@identity

                insert into adm.worker_metadata_attribute_values
                (
                    attribute_id,
                    type_name,
                    data
                )
                values
                (
                    @attribute_id,
                    @type_name,
                    @data
                )";
                    foreach (WorkerAttribute attribute in metadata.Attributes)
                    {
                        SqlParameter[] parameters = new SqlParameter[4];
                        parameters[0] = new SqlParameter("@metadata_id", metadataId);
                        parameters[1] = new SqlParameter("@attribute_name", attribute.Name);
                        parameters[2] = new SqlParameter("@type_name", GetObjectTypeName(attribute));
                        parameters[3] = new SqlParameter("@data", SqlDbType.Xml);
                        parameters[3].Value = SerializeAttributeValue(attribute);
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.AddRange(parameters);
                        sqlCommand.ExecuteNonQuery();
                    }
                    }

                    if (transaction != null)
                        transaction.Commit();
                }
                catch (Exception)
                {
                    if (transaction != null)
                        transaction.Rollback();
                    throw;
                }
                finally
                {
                    if (transaction != null)
                        transaction.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Wrapping keeps the failing exception as InnerException and adds the worker id to
                // the message.
                throw new Exception(string.Format("Metadata insert failed for worker {0}", workerId), ex);
            }
        }

        public void UpdateMetadataAttributes(Worker worker, WorkerMetadata updateMetadata)
        {
            using (SqlConnection dbConn = new SqlConnection(this.ConnectionString))
            {
                dbConn.Open();
                string sql =
                @"declare @attribute_id int

                select
                    @attribute_id = a.attribute_id
                from adm.worker_metadata w
                inner join adm.worker_metadata_attributes a on w.metadata_id = a.metadata_id
                where w.worker_id = @worker_id
                and w.[group] = @group
                and w.sub_group = @sub_group
                and a.attribute_name = @attribute_name

                update adm.worker_metadata_attribute_values
                set
                    type_name = @type_name,
                    data = @data
                where attribute_id = @attribute_id";
                using (SqlCommand dbCmd = new SqlCommand(sql, dbConn))
                {
                    foreach (WorkerAttribute attribute in updateMetadata.Attributes)
                    {
                        SqlParameter[] parameters = new SqlParameter[6];
                        parameters[0] = new SqlParameter("@worker_id", worker.Id);
                        parameters[1] = new SqlParameter("@group", updateMetadata.Group);
                        parameters[2] = new SqlParameter("@sub_group", GetSubgroupValue(updateMetadata.Subgroup));
                        parameters[3] = new SqlParameter("@attribute_name", attribute.Name);
                        parameters[4] = new SqlParameter("@type_name", GetObjectTypeName(attribute));
                        parameters[5] = new SqlParameter("@data", SqlDbType.Xml);
                        parameters[5].Value = SerializeAttributeValue(attribute);
                        dbCmd.Parameters.Clear();
                        dbCmd.Parameters.AddRange(parameters);
                        dbCmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Joins the three tables for the worker, group and subgroup and rebuilds each value from
        /// its stored type name. Returns null when no attribute row matches, because WorkerMetadata
        /// rejects an empty list. A null subgroup finds rows saved with a null subgroup, since
        /// GetSubgroupValue turns both into an empty string.
        /// </summary>
        public WorkerMetadata GetMetadata(Worker worker, string group, string subgroup)
        {
            using (SqlConnection dbConn = new SqlConnection(this.ConnectionString))
            {
                dbConn.Open();
                string sql =
                @"
                select a.metadata_id, a.attribute_name, v.type_name, v.data 
                from adm.worker_metadata_attributes a
                inner join adm.worker_metadata w on a.metadata_id = w.metadata_id
                inner join adm.worker_metadata_attribute_values v on a.attribute_id = v.attribute_id
                where worker_id = @worker_id
                and [group] = @group
                and sub_group = @sub_group";
                using (SqlCommand dbCmd = new SqlCommand(sql, dbConn))
                {
                    dbCmd.Parameters.Add(new SqlParameter("@worker_id", SqlDbType.Int));
                    dbCmd.Parameters["@worker_id"].Value = worker.Id;
                    dbCmd.Parameters.Add(new SqlParameter("@group", SqlDbType.NVarChar));
                    dbCmd.Parameters["@group"].Value = group;
                    dbCmd.Parameters.Add(new SqlParameter("@sub_group", SqlDbType.NVarChar));
                    dbCmd.Parameters["@sub_group"].Value = WorkerMetadataAdmin.GetSubgroupValue(subgroup);
                    using (SqlDataReader reader = dbCmd.ExecuteReader())
                    {
                        // The query has no order by, so attributes come back in no guaranteed
                        // order.
                        List<WorkerAttribute> attributes = new List<WorkerAttribute>();
                        while (reader.Read())
                        {
                            object attributeValue = DeserializeAttributeValue(reader["type_name"].ToString(), reader["data"]);
                            attributes.Add(new WorkerAttribute(Convert.ToString(reader["attribute_name"]), attributeValue));
                        }
                        if (attributes.Count == 0)
                            return null;
                        else
                            return new WorkerMetadata(group, subgroup, attributes);
                    }
                }
            }
        }

        #region private helper methods

        /// <summary>
        /// A DataRow value is recorded under DataSet's type name, so GetMetadata hands that name to
        /// DataSerializer when rebuilding it. Any other value uses its own runtime type, and a null
        /// Value makes GetType throw.
        /// </summary>
        private static string GetObjectTypeName(WorkerAttribute attribute)
        {
            string typeName;
            if (attribute.Value is DataRow)
                typeName = typeof(DataSet).AssemblyQualifiedName;
            else
                typeName = attribute.Value.GetType().AssemblyQualifiedName;

            return typeName;
        }

        private static string SerializeAttributeValue(WorkerAttribute attribute)
        {
            return DataSerializer.SerializeObject(attribute.Value);
        }

        /// <summary>
        /// A NULL data column gives a null attribute value without calling DataSerializer.
        /// </summary>
        private static object DeserializeAttributeValue(string typeName, object value)
        {
            if (value == DBNull.Value)
                return null;
            else
                return DataSerializer.DeserializeObject(typeName, value.ToString());
        }

        /// <summary>
        /// SQL's = never matches NULL, so a null subgroup is written and searched as an empty
        /// string; otherwise these queries could not find a NULL sub_group.
        /// </summary>
        private static string GetSubgroupValue(string subgroup)
        {
            return subgroup ?? string.Empty;
        }

        #endregion
    }
}
