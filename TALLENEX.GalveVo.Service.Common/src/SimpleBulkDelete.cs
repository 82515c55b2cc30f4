/*
 * Deletes many rows by key in one batch. The key values are bulk-copied into a newly created
 * single-column table. One batch of DELETE ... INNER JOIN statements then removes the matching
 * rows from every physical table in the entity's attribute groups and drops the staging table, all
 * in one transaction. Tables other than the fact table are reached by joining to the fact table on
 * ac_id; the fact table itself is filtered on the key column. The finally block drops the staging
 * table again if it still exists.
 */
using TALLENEX.TM.Framework.DAL;
using TALLENEX.TM.Framework.DDL;
using TALLENEX.TM.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace TALLENEX.GalveVo.Service.Common
{
    public class SimpleBulkDelete
    {
        private static string CreateTempTable()
        {
            // A new GUID in the name gives each call its own staging table.
            string tableName = DBUtils.ToDatabaseObjectName("simple_bulk_delete_" + Guid.NewGuid());
            string qry = String.Format("CREATE TABLE {0} ( id bigint );", tableName);

            // Each helper opens its own connection from the default connection string. So the
            // staging table must be a permanent table that the separate bulk-copy and delete
            // connections can all see.
            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand(qry, conn))
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }

            return tableName;
        }

        private static void DeleteTempTable(String tempTalbeName)
        {
            // The existence check turns the drop into a no-op when the batch's own DROP TABLE has
            // already run, so the cleanup does not fail after a success.
            string sqlCommand = string.Format(@"
                IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'{0}') AND type in (N'U'))
	                DROP TABLE {0}", tempTalbeName);

            using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand(sqlCommand, conn))
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private string GetKeyColumnName(string fullyQualifiedDatabaseObjectName)
        {
            string[] fullyQualifiedDatabaseObjectNameSplit = fullyQualifiedDatabaseObjectName.Split('.');
            // Takes the last dot-separated part, so "dbo.facts.acct_key" gives "acct_key". A name
            // with no dot is returned whole.
            return fullyQualifiedDatabaseObjectNameSplit[fullyQualifiedDatabaseObjectNameSplit.Length - 1];
        }

        public void SqlBulkDelete(Entity entity, TALLENEX.TM.Framework.DDL.Attribute keyField, List<long> keyFieldValues)
        {
            SqlTransaction transaction = null;
            string tempTableName = string.Empty;


            try
            {
                tempTableName = CreateTempTable();
                string keyColName = GetKeyColumnName(keyField.FullyQualifiedDatabaseObjectName);

                DataTable dt = GetDataTable(keyFieldValues);
                // An empty primary-key name excludes no column from the mapping, so the id column
                // is copied. The copy commits on its own connection before the delete transaction
                // starts.
                SimpleBulkInsert.SqlBulkInsert(dt, tempTableName, "");

                StringBuilder deleteStatement = new StringBuilder();
                Entity factEntity = entity.FactEntity;

                foreach (AttributeGroup ag in entity.AttributeGroups)
                {
                    string attrGroupFullyQualifiedDatabaseObjectName = ag.PhysicalEntity.FullyQualifiedDatabaseObjectName;
                    // Statements run in AttributeGroups order. A non-fact delete finds its rows
                    // only while the fact rows it joins through still exist, so the fact table's
                    // group has to follow the others.
                    if (ag.PhysicalEntity.EntityID == factEntity.EntityID)
                    {
                        deleteStatement.AppendFormat("DELETE i FROM {0} i INNER JOIN {1} l ON i.{2} = l.id; \r\n",
                            attrGroupFullyQualifiedDatabaseObjectName, tempTableName, keyColName);
                    }
                    else
                    {
                        deleteStatement.AppendFormat("DELETE  i FROM {0} i INNER JOIN {1} f ON i.ac_id=f.ac_id INNER JOIN {2} l ON f.{3} = l.id; ",
                            attrGroupFullyQualifiedDatabaseObjectName, factEntity.FullyQualifiedDatabaseObjectName,
                            tempTableName, keyColName);
                    }
                }

                // The drop is part of the transaction, so a rollback also undoes it, and the
                // finally block then removes the table.
                deleteStatement.AppendFormat("DROP TABLE {0};", tempTableName);

                using (SqlConnection conn = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    conn.Open();
                    transaction = conn.BeginTransaction();
                    using (SqlCommand cmd = new SqlCommand(deleteStatement.ToString(), conn, transaction))
                    {
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }

            catch (Exception)
            {
                // A rollback is tried only if a transaction was begun and its connection is still
                // open. The original exception is then rethrown with its stack trace intact.
                if (transaction != null && transaction.Connection.State == ConnectionState.Open)
                {
                    transaction.Rollback();
                }
                throw;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempTableName))
                {
                    DeleteTempTable(tempTableName);
                }
            }
        }

        private static DataTable GetDataTable(List<long> values)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("id", typeof(long)));

            foreach (long value in values)
            {
                DataRow dRow;
                dRow = dt.NewRow();
                dRow["id"] = value;
                dt.Rows.Add(dRow);
            }

            return dt;
        }
    }
}
