/*
 * Writes and reads row-level history for one entity. The constructor resolves three related
 * entities: the history entity that stores row copies, that entity's own history entity used as a
 * link table tying each version to its master row and log id, and the history schema's log entity.
 * A caller first creates a log record with CreateHistoryLogRecord and passes its id to a
 * SaveHistory overload. That overload either runs a database save procedure or streams a delta
 * query and bulk-inserts each batch into the history and link tables. The GetHistory and
 * mapping-rule methods read back through the same link and log tables.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.DDL.BulkOperation;
using TALLENEX.TM.Framework.DDL.QueryBuilder;
using System.Collections.Generic;

namespace TALLENEX.TM.Framework.DDL.History
{
	public class HistoryManager
	{
		protected Entity _entity;
		protected Entity _historyEntity;
		protected Entity _historyLinkEntity;
		protected Entity _historyLogEntity;

		/// <summary>
		/// Number of rows read from the delta reader per batch; the same count of identifiers is
		/// reserved per batch, so one loop pass handles at most this many rows.
		/// </summary>
		public long BATCH_SIZE = 10000;

		/// <summary>
		/// The entity must have a history entity, otherwise reading its HistoryEntity on the next
		/// line throws. The link and log entities are taken from the history side, not from the
		/// source entity's own schema.
		/// </summary>
		public HistoryManager(Entity entity)
		{
			_entity = entity;
			_historyEntity = _entity.HistoryEntity;
			_historyLinkEntity = _historyEntity.HistoryEntity;
			_historyLogEntity = _historyEntity.Schema.HistoryLogEntity;
		}

		public static long CreateHistoryLogRecord(Schema historySchema, DateTime logDate, string userId)
		{
			return CreateHistoryLogRecord(historySchema, logDate, userId, -1);
		}

		/// <summary>
		/// Reserves the next identifier, fills one row shaped like the log table, inserts it and
		/// returns the identifier so later saves can stamp their rows with it. A mappingProcessId
		/// of -1, as the shorter overload passes, leaves mapping_process_id at whatever the new row
		/// holds by default.
		/// </summary>
		public static long CreateHistoryLogRecord(Schema historySchema, DateTime logDate, string userId, long mappingProcessId)
		{
			//Get the next identifier
			long logID = historySchema.DDLObjectManager.GetNextIdentifier();

			//Get the structure of this table
			DataTable logStructure = historySchema.HistoryLogEntity.ToDataTable();

			//Create a new row
			DataRow dr = logStructure.NewRow();
			dr["log_id"] = logID;
			dr["log_date"] = logDate;
			dr["user_id"] = userId;

			// Any non-negative id is stored, so 0 is written while -1 or lower is not.
			if (mappingProcessId > -1)
			{
				dr["mapping_process_id"] = mappingProcessId;
			}

			//Create and execute an insert statement
			InsertStatementExpression ise = new InsertStatementExpression(historySchema.HistoryLogEntity, dr);
			historySchema.Repository.ExecuteStatement(ise);

			return logID;
		}

		/// <summary>
		/// Picks a procedure and runs it as "exec [schema].[command] logID", for example "exec
		/// [hist].[save_x] 42" for log id 42. The versioning command is used only when
		/// BulkUpdateManager reports row versioning for the master entity's fact entity (or the
		/// master entity itself when it has no fact entity) and useRowVersioning is true. Because
		/// of the order of the &amp;&amp; operands, the database check runs before the flag is
		/// tested.
		/// </summary>
		public void SaveHistory(long logID, bool useRowVersioning)
		{
			//get command name
			string commandName;

			if (BulkUpdateManager.ShouldUseRowVersioning((_historyEntity.MasterEntity.FactEntity ?? _historyEntity.MasterEntity).FullyQualifiedDatabaseObjectName, new SqlConnection(DDLService.GetDefaultConnectionString()), null) && useRowVersioning != false)
			{
				commandName = string.Format("[{0}].[{1}]",
				_historyEntity.Schema.FullyQualifiedDatabaseObjectName,
				_historyEntity.SaveHistoryVersionCommand);

			}
			else 
			{
				commandName = string.Format("[{0}].[{1}]",
				_historyEntity.Schema.FullyQualifiedDatabaseObjectName,
				_historyEntity.SaveHistoryCommand);
			}

			//Execute the history save command
			_entity.Schema.Repository.ExecuteStatement(string.Format("exec {0} {1}", commandName, logID), HistoryCommandType.SaveProcedure);
		}

		/// <summary>
		/// Streams the delta query over a connection this method opens and closes itself. Each
		/// result row carries master_ac_id, hash_key, history_log_id and then the non-key
		/// attributes. Each batch is split into a history part and a link part that share freshly
		/// reserved version ids.
		/// </summary>
		public void SaveHistory(long logID, DataTable dt)
		{
			//Instantiate the connection
			string connectionString = _entity.Schema.Repository.ConnectionString;
			SqlConnection conn = new SqlConnection(connectionString);
			conn.Open();

			//Instantiate the command
			SqlCommand cmd = new SqlCommand(GetDeltaSQL(logID, dt), conn);
			// Zero removes the command timeout, so the delta query can run as long as it needs.
			cmd.CommandTimeout = 0;


			//Execute the command
			SqlDataReader rdr = cmd.ExecuteReader();

			//Get the batch datatable
			DataTable batch = rdr.ToDataTable(BATCH_SIZE);

			//Loop through while the batch has rows
			while (batch.Rows.Count > 0)
			{
				//Get the next batch of identifiers
				long id = _entity.DDLObjectManager.GetNextIdentifier(batch.Rows.Count);

				//copy the batch schema
				DataTable historyLinkSchema = batch.Clone();

				//create a version table column
				DataColumn historyIdColumn = new DataColumn("version_ac_id", typeof(long));
				historyIdColumn.AutoIncrement = true;
				// Seeding the auto-increment column with the reserved start id numbers the merged
				// rows consecutively: a batch of 3 rows with id 500 gets version ids 500, 501 and
				// 502, matching the block of identifiers just reserved.
				historyIdColumn.AutoIncrementSeed = id;
				historyIdColumn.AutoIncrementStep = 1;

				//add the column to the schema
				historyLinkSchema.Columns.Add(historyIdColumn);

				// Merging copies the batch rows into the clone, which fills the new column from
				// its seed. Moving the column to ordinal 3 gives the order master_ac_id, hash_key,
				// history_log_id, version_ac_id, then the attributes.
				historyLinkSchema.Merge(batch);
				historyLinkSchema.Columns["version_ac_id"].SetOrdinal(3);

				DataTable historyLinkTable = historyLinkSchema.Copy();

				//Remove columns from history link
				int firstColumnToRemove = historyLinkTable.Columns.Count;
				// Removing from the last column down to index 4 keeps only the first four columns
				// for the link table; going backwards keeps the remaining indexes valid.
				for (int i = firstColumnToRemove - 1; i > 3; i--)
				{
					historyLinkTable.Columns.RemoveAt(i);
				}

				//remove columns from history
				for (int i = 0; i < 3; i++)
				{
					// Removing index 0 three times drops master_ac_id, hash_key and
					// history_log_id, leaving version_ac_id followed by the attributes for the
					// history table.
					historyLinkSchema.Columns.RemoveAt(0);
				}

				//elimiate the alias
				historyLinkSchema.Columns["version_ac_id"].ColumnName = _historyEntity.PrimaryKeyAttributes[0].Name;


				//Bulk Insert into history table
				BulkInsertManager b = new BulkInsertManager(_historyEntity);
				// The history table's key column now holds the version id under the history
				// entity's key name.
				b.QueueTable(historyLinkSchema);
				// History rows are inserted before the link rows that refer to them; the first
				// Commit passes false, the second uses the default.
				b.Commit(false);

				b = new BulkInsertManager(_historyLinkEntity);
				b.QueueTable(historyLinkTable);
				b.Commit();

				//get the next batch
				batch = rdr.ToDataTable(BATCH_SIZE);
			}

			//tear down
			rdr.Close();
			// The reader is closed before the connection it reads from.
			conn.Close();
		}

		/// <summary>
		/// Same batching as the DataTable overload, but over the delete query and on a connection
		/// the caller supplies and keeps. The connection must already be open, and it is left open.
		/// deleteFrom selects the query as described at GetDeltaSQLDelete.
		/// </summary>
		public void SaveHistoryDelete(long logID, string tmpTableName, SqlConnection conn, int deleteFrom)
		{ 
			//Instantiate the command
			SqlCommand cmd = new SqlCommand(GetDeltaSQLDelete(logID, tmpTableName, deleteFrom), conn);
			// Zero removes the command timeout.
			cmd.CommandTimeout = 0;

			//Execute the command
			SqlDataReader rdr = cmd.ExecuteReader();

			//Get the batch datatable
			DataTable batch = rdr.ToDataTable(BATCH_SIZE);

			//Loop through while the batch has rows
			while (batch.Rows.Count > 0)
			{
				//Get the next batch of identifiers
				long id = _entity.DDLObjectManager.GetNextIdentifier(batch.Rows.Count);

				//copy the batch schema
				DataTable historyLinkSchema = batch.Clone();

				//create a version table column
				DataColumn historyIdColumn = new DataColumn("version_ac_id", typeof(long));
				historyIdColumn.AutoIncrement = true;
				// Version ids again start at the reserved id and step by one, so they match the
				// reserved block.
				historyIdColumn.AutoIncrementSeed = id;
				historyIdColumn.AutoIncrementStep = 1;

				//add the column to the schema
				historyLinkSchema.Columns.Add(historyIdColumn);

				historyLinkSchema.Merge(batch);
				historyLinkSchema.Columns["version_ac_id"].SetOrdinal(3);

				DataTable historyLinkTable = historyLinkSchema.Copy();

				//Remove columns from history link
				int firstColumnToRemove = historyLinkTable.Columns.Count;
				for (int i = firstColumnToRemove - 1; i > 3; i--)
				{
					historyLinkTable.Columns.RemoveAt(i);
				}

				//remove columns from history
				for (int i = 0; i < 3; i++)
				{
					historyLinkSchema.Columns.RemoveAt(0);
				}

				//Bulk Insert into history table
				historyLinkSchema.Columns["version_ac_id"].ColumnName = _historyEntity.PrimaryKeyAttributes[0].Name;

				BulkInsertManager b = new BulkInsertManager(_historyEntity);
				b.QueueTable(historyLinkSchema);
				// History rows are written before the link rows, as in the DataTable overload.
				b.Commit(false);

				b = new BulkInsertManager(_historyLinkEntity);
				b.QueueTable(historyLinkTable);
				b.Commit();

				//get the next batch
				batch = rdr.ToDataTable(BATCH_SIZE);
			}

			// Only the reader is closed, which frees the caller's connection for its next command.
			rdr.Close();

			
		}
		
		/// <summary>
		/// MinValue to MaxValue covers every log date, so all versions of the row are returned.
		/// </summary>
		public DataTable GetHistory(long rowID)
		{
			return GetHistory(rowID, DateTime.MinValue, DateTime.MaxValue);

		}

		/// <summary>
		/// Versions from fromDate onward, with no upper bound.
		/// </summary>
		public DataTable GetHistory(long rowID, DateTime fromDate)
		{
			return GetHistory(rowID, fromDate, DateTime.MaxValue);
		}


		/// <summary>
		/// Builds a select over the history entity with l.log_date and l.user_id spliced in before
		/// FROM. It joins the link table where the history key equals version_ac_id and
		/// master_ac_id equals rowID, then joins the log table by log id. The date criteria begin
		/// with "and", so they extend the log join's ON clause. Between includes both ends, and
		/// results come newest first. Replace acts on each "FROM" in the select text, so the splice
		/// expects exactly one.
		/// </summary>
		public DataTable GetHistory(long rowID, DateTime fromDate, DateTime toDate)
		{
			//instantiate the template
			string historySQL =
			@"{0}
                inner join {1} hl on [{2}] = hl.version_ac_id and hl.master_ac_id = {3}
                inner join {4} l on hl.history_log_id = l.log_id
                {5}
                {6}";


			//Get the native output of this entity
			SelectQueryExpression sqe = new SelectQueryExpression(_historyEntity);

			//Get the primary key
			string key = _historyEntity.PrimaryKeyAttributes[0].Name;

			//add in the date criteria
			string criteria = string.Format("and l.log_date between '{0}' and '{1}'", DBUtils.DBQuote(DBUtils.GetISODateTimeString(fromDate)), DBUtils.DBQuote(DBUtils.GetISODateTimeString(toDate)));

			//Instantiate the template
			historySQL = string.Format(
										historySQL,
										sqe.ToString().Replace("FROM",
										@",l.log_date,
                        l.user_id 
                        FROM"),
										_historyLinkEntity.FullyQualifiedDatabaseObjectName,
										key,
										rowID,
										_historyLogEntity.FullyQualifiedDatabaseObjectName,
										criteria,
										" ORDER BY l.log_date DESC");

			return _historyEntity.Schema.Repository.ExecuteQuery(historySQL);
		}

		/// <summary>
		/// Distinct ids of rules linked to the mapping process recorded in the log row of history
		/// version rowId.
		/// </summary>
		public DataTable GetMappingRulesHistoryIds(long rowId)
		{
			string sql = String.Format(
			@"select distinct r.rule_id from adm.rules r
                                        inner join adm.mapping_process_rule_link mp on mp.rule_id = r.rule_id
                                        inner join {0} hl on mp.mapping_process_id = hl.mapping_process_id
                                        inner join {1} eh on hl.log_id = eh.history_log_id
                                        where eh.version_ac_id = {2}",
										_historyLogEntity.FullyQualifiedDatabaseObjectName,
										_historyLinkEntity.FullyQualifiedDatabaseObjectName,
										rowId);

			return _historyEntity.Schema.Repository.ExecuteQuery(sql);
		}

		/// <summary>
		/// Same as the one-argument overload, narrowed to rules with a keyword matching
		/// 'DestinationAttributeName%' followed by attributeName, with single quotes doubled. For
		/// "Amount" the keyword must start with DestinationAttributeName and end with Amount. A
		/// null name formats as empty, so the pattern then matches any keyword starting with
		/// DestinationAttributeName.
		/// </summary>
		public DataTable GetMappingRulesHistoryIds(long rowId, string attributeName)
		{
			string safeAttributeName = attributeName == null ? null : attributeName.Replace("'", "''");

			string sql = String.Format(
			@"select distinct r.rule_id from adm.rule_keywords rk
                                        inner join adm.rules r on rk.rule_id = r.rule_id
                                        inner join adm.mapping_process_rule_link mp on mp.rule_id = r.rule_id
                                        inner join {0} hl on mp.mapping_process_id = hl.mapping_process_id
                                        inner join {1} eh on hl.log_id = eh.history_log_id
                                        where eh.version_ac_id = {2} and
                                        rk.keyword like 'DestinationAttributeName%{3}'",
										_historyLogEntity.FullyQualifiedDatabaseObjectName,
										_historyLinkEntity.FullyQualifiedDatabaseObjectName,
										rowId,
										safeAttributeName);

			return _historyEntity.Schema.Repository.ExecuteQuery(sql);
		}

		/// <summary>
		/// Rule details rather than ids, without DISTINCT, so a rule can appear once per matching
		/// join path.
		/// </summary>
		public DataTable GetMappingRulesHistory(long rowId)
		{
            string sql = String.Format(
			@"select r.master_rule_id, r.rule_id, r.rule_name, r.version_create_date, r.label from adm.rules r
                                        inner join adm.mapping_process_rule_link mp on mp.rule_id = r.rule_id
                                        inner join {0} hl on mp.mapping_process_id = hl.mapping_process_id
                                        inner join {1} eh on hl.log_id = eh.history_log_id
                                        where eh.version_ac_id = {2}",
										_historyLogEntity.FullyQualifiedDatabaseObjectName,
										_historyLinkEntity.FullyQualifiedDatabaseObjectName,
										rowId);

			return _historyEntity.Schema.Repository.ExecuteQuery(sql);
		}

		/// <summary>
		/// Adds the link's conditional_rule_version_id and filters by the same keyword pattern and
		/// quoting as the matching ids overload.
		/// </summary>
		public DataTable GetMappingRulesHistory(long rowId, string attributeName)
		{
			string safeAttributeName = attributeName == null ? null : attributeName.Replace("'", "''");

            string sql = String.Format(
			@"select r.master_rule_id, r.rule_id, r.rule_name, r.version_create_date, r.label, mp.conditional_rule_version_id from adm.rule_keywords rk
                                        inner join adm.rules r on rk.rule_id = r.rule_id
                                        inner join adm.mapping_process_rule_link mp on mp.rule_id = r.rule_id
                                        inner join {0} hl on mp.mapping_process_id = hl.mapping_process_id
                                        inner join {1} eh on hl.log_id = eh.history_log_id
                                        where eh.version_ac_id = {2} and
                                        rk.keyword like 'DestinationAttributeName%{3}'",
										_historyLogEntity.FullyQualifiedDatabaseObjectName,
										_historyLinkEntity.FullyQualifiedDatabaseObjectName,
										rowId,
										safeAttributeName);

			return _historyEntity.Schema.Repository.ExecuteQuery(sql);
		}

		

		/// <summary>
		/// Returns the SQL for rows that need a new history version. The first union branch returns
		/// entity rows whose binary_checksum of the non-key attributes differs from the hash_key of
		/// the version logged at that master's latest log date. The second branch returns rows with
		/// no history at all. Each row is tagged with logID as history_log_id. The placeholders are
		/// {0} key, {1} attribute list, {2} entity, {3} link table, {4} log table, {5} log id and
		/// {6} optional filter.
		/// </summary>
		protected string GetDeltaSQL(long logID, DataTable dt)
		{
			string sql =
			@"select e.[{0}] master_ac_id, binary_checksum({1}) hash_key, {5} history_log_id, {1}
                            from {2} e {6}
                            inner join  
                                (select h.master_ac_id, h.hash_key, h.history_log_id, h.version_ac_id, lbd.log_date
                                from {3} h
                                inner join {4} b on h.history_log_id = b.log_id
                                inner join 
	                                (select h1.master_ac_id, max(l1.log_date) log_date
	                                from {3} h1
	                                inner join {4} l1 on h1.history_log_id= l1.log_id
	                                group by h1.master_ac_id) lbd
                                on h.master_ac_id = lbd.master_ac_id and b.log_date = lbd.log_date) h
                            on e.[{0}] = h.master_ac_id and binary_checksum({1}) != h.hash_key
                            union all
                            select e.[{0}] master_ac_id, binary_checksum({1}) hash_key, {5} history_log_id, {1}
                            from {2} e {6}
                            where not exists (select null
				                from {3} h
				                where h.master_ac_id = e.[{0}])";

			//Primary Key on the Entity
			string key = _entity.PrimaryKeyAttributes[0].Name;

			//setup the attribute sql
			List<string> attSQL = new List<string>();

			// Only non-key attributes are listed, in entity order. This order fixes both the
			// checksum input and the columns later bulk-inserted into the history table: for
			// attributes ac_id (key), name and amount the list is "e.[name], e.[amount]".
			foreach (Attribute att in _entity.Attributes)
			{
				if (!att.IsPrimary)
				{
					attSQL.Add(string.Format("e.[{0}]", att.Name));
				}
			}

			//setup the attribute sql string
			string attributesSQL = String.Join(", ", attSQL.ToArray());

			//setup the entity
			string entitySQL = _entity.FullyQualifiedDatabaseObjectName;

			//setup history link
			string historyLinkSQL = _historyLinkEntity.FullyQualifiedDatabaseObjectName;

			//setup log table
			string logSQL = _historyLogEntity.FullyQualifiedDatabaseObjectName;

			//setup filter
			string filterSQL = String.Empty;

			//is there a details table?
			if (dt != null)
			{
				//create a temporary unique temporary table.
				string tmpTableName = DBUtils.GetUniqueTempTableName();

				//bulk insert the values
				BulkOperationManager.BulkInsert(dt, tmpTableName, _historyEntity.Schema.Repository.Connection, null);

                // With a details table, its rows go into a uniquely named temp table, and an inner
                // join on the key keeps only matching entity rows. Because {6} follows "from {2}
                // e" in both union branches, the filter limits both. dt must therefore have a
                // column named like the key.
                filterSQL = string.Format("inner join {0} t on e.[{1}] = t.[{1}]", tmpTableName, key);
			}

			//fill in the template
			sql = string.Format(
						sql,
						key,
						attributesSQL,
						entitySQL,
						historyLinkSQL,
						logSQL,
						logID,
                        filterSQL);

			return sql;
		}

		/// <summary>
		/// Selects the entity rows affected by a delete, in the same column shape as GetDeltaSQL
		/// output but with hash_key fixed at 0. For deleteFrom 1, entity rows are matched against
		/// ac_id values in the table named in the first template. For 2, adm.mapping_link is
		/// followed from the source rows in tmpTableName to their destination rows. Any other value
		/// leaves the template empty, so an empty string is returned. The placeholders are {0} key,
		/// {1} log id, {2} attributes, {3} entity and {4} temp table.
		/// </summary>
		protected string GetDeltaSQLDelete(long logID, string tmpTableName, int deleteFrom)
		{
			//Instantiate the template
			string sql = string.Empty;
			if (deleteFrom == 1)
			{
				// data being replaced directly in the selected pdf
				sql = @"SELECT e.[{0}] master_ac_id, 0 hash_key, {1} history_log_id, {2}
                          FROM {3} e 
                          INNER JOIN  
                                    (
            	                      SELECT t.ac_id FROM replace_tmp t
                                    ) del ON del.ac_id = e.[TALLENEX ID];";

			

			}
			if (deleteFrom == 2)
			{
				// data being deleted directly from a target pdf
				sql = @"SELECT e.[{0}] master_ac_id, 0 hash_key, {1} history_log_id, {2}
                           FROM {3} e 
                            INNER JOIN  
                                        (
            	                          SELECT destination_row_id FROM adm.mapping_link m
            	                          INNER JOIN {4} t on m.source_row_id = t.ac_id                                    	
                                        ) del ON del.destination_row_id = e.[{0}];";
			}

			//Primary Key on the Entity
			string key = _entity.PrimaryKeyAttributes[0].Name;

			//setup the attribute sql
			List<string> attSQL = new List<string>();

			// Same non-key attribute list as in GetDeltaSQL, so deleted rows fit the same history
			// column layout.
			foreach (Attribute att in _entity.Attributes)
			{
				if (!att.IsPrimary)
				{
					attSQL.Add(string.Format("e.[{0}]", att.Name));
				}
			}

			//setup the attribute sql string
			string attributesSQL = String.Join(", ", attSQL.ToArray());

			//setup the entity
			string entitySQL = _entity.FullyQualifiedDatabaseObjectName;
		

			//fill in the template
			sql = string.Format(sql, key, logID, attributesSQL, entitySQL, tmpTableName);

			return sql;
		}
	}
}
