/*
 * Records a history snapshot for one entity. The overloads narrow a table name to an Entity
 * through the "adm" schema of a DDLService, creating a new service when none is given. They then
 * insert a history log row stamped with the current time and a user name, "Sys" unless one is
 * supplied. Finally a HistoryManager runs the save command under that log id. An empty table name,
 * null service, null entity or entity without a history entity returns with nothing written.
 */
using System;
using TALLENEX.TM.Utilities;
using TALLENEX.TM.Framework.DDL.BulkOperation;

namespace TALLENEX.TM.Framework.DDL.History
{
	public static class HistoryHelper
	{
		public static void SaveHistory(string tableName, bool useRowVersioning)
		{
			SaveHistory(tableName, new DDLService(), useRowVersioning);
		}


		public static void SaveHistory(string tableName, DDLService ddlService, bool useRowVersioning)
		{
			//Get Entity
			Entity e = GetEntity(tableName, ddlService);

			if (e == null)
			{
				return;
			}

			//Save History
			SaveHistory(e, useRowVersioning);
		}

		public static void SaveHistory(Entity entity, bool useRowVersioning)
		{
			SaveHistory(entity, "Sys", useRowVersioning);
		}

		public static void SaveHistory(Entity entity, string userName, bool useRowVersioning)
		{
			//validate parameters
			if (entity == null)
			{
				return;
			}

			//setup parameters
			long batchId = 0;

			//Create the history log record
			if (entity.HistoryEntity != null)
			{
				batchId = HistoryManager.CreateHistoryLogRecord(entity.HistoryEntity.Schema, DateTime.Now, userName);
			}

			//Save Changes
			if (entity.HistoryEntity != null)
			{
				HistoryManager hm = new HistoryManager(entity);

				hm.SaveHistory(batchId, useRowVersioning);
			}
		}

		private static Entity GetEntity(string tableName, DDLService ddlService)
		{
			//Validate Paremeters
			if (string.IsNullOrEmpty(tableName))
			{
				return null;
			}

			if (ddlService == null)
			{
				return null;
			}

			return ddlService.Schemas["adm"].Entities[tableName];
		}
	}
}
