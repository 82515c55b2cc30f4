/*
 * Reads and writes tag types, their lookup values and tags in the adm.tag_type, adm.tag_lookup and
 * adm.tag SQL Server tables through ADO.NET. Each public method opens its own connection from
 * DDLService.GetDefaultConnectionString() and passes it, already open, to private helpers. The
 * save methods choose between insert and update by looking at the item's id. Inserts return the
 * new SCOPE_IDENTITY() value. Updates re-select the row and throw ItemNotFoundException when no
 * row has that id. Only the replacement of a tag type's lookups runs inside a transaction; every
 * other write is a single statement or an unwrapped sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Framework.ContractModel.Tagger;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.Service.Tagging
{
    /// <summary>
    /// Has no fields, so all state lives in the database and in each call's own connection.
    /// </summary>
    public class TaggerTagTypesManager : ITaggerTagTypesManager
    {
        #region ITaggerTagTypesManager Members

        public GetAllTagTypesResponse GetAllTagTypes(GetAllTagTypesRequest request)
        {
            // A null request is treated as IncludeLocked = false, so only unlocked types come
            // back.
            bool includeLocked = request == null ? false : request.IncludeLocked;
            GetAllTagTypesResponse response;
            try
            {
                // locked is compared with the string 'False', which SQL Server converts to bit 0.
                // Without the WHERE clause, locked and unlocked types are both returned.
                string query = includeLocked ? @"SELECT tag_type_id,tag_type_name,locked
              FROM adm.tag_type;"
                                              : @"SELECT tag_type_id,tag_type_name,locked
              FROM adm.tag_type
                WHERE locked='False';";
                using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    response = new GetAllTagTypesResponse();
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        // TagTypes is created before any row is read, so an empty table gives an
                        // empty list rather than null.
                        response.TagTypes = new List<TagTypeSummary>();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The typed getters throw on a NULL column value, so these three
                                // columns must be non-null for every row read.
                                response.TagTypes.Add(new TagTypeSummary
                                                          {
                                                              Locked = reader.GetBoolean(reader.GetOrdinal("locked")),
                                                              TagTypeId =
                                                                  reader.GetInt64(reader.GetOrdinal("tag_type_id")),
                                                              TagTypeName =
                                                                  reader.GetString(reader.GetOrdinal("tag_type_name"))
                                                          });

                            }
                        }
                    }
                }
            }
            catch
            {
                // Rethrows the same exception with its stack intact. The using blocks have already
                // disposed the reader, command and connection.
                throw;
            }
            return response;
        }

        public SaveTagTypeResponse SaveTagType(SaveTagTypeRequest request)
        {
            // A null request and a null TagTypeItem are both reported under the parameter name
            // "request". Both checks, and the name check below, run before any connection is
            // opened.
            if (request == null || request.TagTypeItem == null)
            {
                throw new ArgumentNullException("request");
            }
            if (string.IsNullOrEmpty(request.TagTypeItem.TagTypeName))
            {
                throw new ArgumentNullException("TagTypeName");
            }
            var response = new SaveTagTypeResponse();
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                // Ids above zero update and zero or negative ids insert. For example, TagTypeId 7
                // renames row 7, while TagTypeId 0 creates a new unlocked row and returns its
                // identity.
                if (request.TagTypeItem.TagTypeId > 0)
                {
                    response.TagTypeId = UpdateTagType(request.TagTypeItem, connection);
                }
                else
                {
                    response.TagTypeId = NewTagType(request.TagTypeItem, connection);
                }
            }
            return response;
        }

        /// <summary>
        /// Renames an unlocked tag type and, if lookup values are supplied, replaces all of them.
        /// The statements run on the caller's open connection; the lookup replacement runs in a transaction.
        /// </summary>
        private long UpdateTagType(TagType tagType, SqlConnection connection)
        {
            long id = 0;
            // The trailing SELECT has no locked filter. A locked row is left unrenamed, yet its id
            // is still read back, so ItemNotFoundException only means that no row has this id.
            string queryOne = @"UPDATE adm.tag_type 
                   SET tag_type_name=@tagTypeName
                   WHERE tag_type_id=@tagTypeId
                   AND locked='False'; 
                  SELECT tag_type_id FROM adm.tag_type
                    WHERE tag_type_id=@tagTypeId";

            using (SqlCommand command = new SqlCommand(queryOne, connection))
            {
                command.Parameters.Add("@tagTypeName", SqlDbType.NVarChar).Value = tagType.TagTypeName;
                command.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = tagType.TagTypeId;
                // The UPDATE yields no result set, so the reader's first result is the SELECT. The
                // reader is closed by its using block before the lookup statements run. This
                // matters because a connection without MARS allows only one open reader.
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        id = reader.GetInt64(reader.GetOrdinal("tag_type_id"));
                    }
                    else
                    {
                        throw new ItemNotFoundException("adm.tag_type", tagType.TagTypeId);
                    }
                }
            }
            // A null or empty list keeps the existing lookups. A non-empty list replaces them all:
            // sending [A, B] to a type that has [X] leaves exactly A and B, with new ids. This
            // runs even when the rename above was skipped because the type is locked.
            if (tagType.LookUpItems != null && tagType.LookUpItems.Count > 0)
            {
                // The transaction is opened with T-SQL on the same connection, so later commands
                // on it take part without setting SqlCommand.Transaction.
                ExecuteStatement("BEGIN TRANSACTION;", connection);
                try
                {
                    // Delete comes before insert so that the new list replaces the old one instead
                    // of being added to it.
                    DeleteAllLookupItems(tagType.TagTypeId, connection);
                    InsertLookUpValues(tagType.LookUpItems, tagType.TagTypeId, connection);
                    ExecuteStatement("COMMIT TRANSACTION;", connection);
                }
                catch
                {
                    // The @@TRANCOUNT guard issues ROLLBACK only while a transaction is still
                    // open. The original exception is then rethrown.
                    ExecuteStatement("IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION;", connection);
                    throw;
                }
            }
            return id;
        }

        /// <summary>
        /// Removes every lookup row of one tag type. It is called only from UpdateTagType, inside
        /// that method's transaction.
        /// </summary>
        private void DeleteAllLookupItems(long tagTypeId, SqlConnection connection)
        {
            string queryDeleteLookuItems = @"DELETE FROM adm.tag_lookup WHERE tag_type_id=@tagTypeId";
            using (SqlCommand commandDelete = new SqlCommand(queryDeleteLookuItems, connection))
            {
                commandDelete.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = tagTypeId;
                commandDelete.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a statement that takes no parameters and returns no rows. Here it sends the
        /// transaction control text.
        /// </summary>
        private void ExecuteStatement(string statement, SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(statement, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the type, then its lookups under the new id. No transaction wraps these steps,
        /// so if a lookup insert fails, the new tag type row and any lookups already inserted
        /// remain.
        /// </summary>
        private long NewTagType(TagType tagType, SqlConnection connection)
        {
            long tagTypeId = InsertTagType(tagType, connection);
            if (tagType.LookUpItems != null && tagType.LookUpItems.Count > 0)
            {
                InsertLookUpValues(tagType.LookUpItems, tagTypeId, connection);
            }
            return tagTypeId;
        }

        /// <summary>
        /// Inserts items one at a time in enumeration order, each as its own command. The returned
        /// lookup ids are discarded.
        /// </summary>
        private void InsertLookUpValues(IEnumerable<TagLookUpItem> lookupItems, long tagTypeId, SqlConnection connection)
        {
            foreach (TagLookUpItem item in lookupItems)
            {
                InsertLookUpValue(item, tagTypeId, connection);
            }
        }

        /// <summary>
        /// Any LookUpId already set on the item is ignored; the database assigns the id.
        /// </summary>
        private long InsertLookUpValue(TagLookUpItem lookupItem, long tagTypeId, SqlConnection connection)
        {
            long id;
            string queryInsert = @"INSERT INTO adm.tag_lookup(tag_type_id,tag_lookup_value) 
                 VALUES(@tagTypeId,@tagLookupValue);
                  SELECT SCOPE_IDENTITY() as LookUpId;";
            using (SqlCommand command = new SqlCommand(queryInsert, connection))
            {
                command.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = tagTypeId;
                command.Parameters.Add("@tagLookupValue", SqlDbType.NVarChar).Value = lookupItem.LookUpValue;
                // SCOPE_IDENTITY() comes back as a decimal, which Convert.ToInt64 turns into the
                // long id. It reflects the insert in this scope, not inserts made by triggers.
                id = Convert.ToInt64(command.ExecuteScalar());
            }
            return id;
        }

        private long InsertTagType(TagType tagType, SqlConnection connection)
        {
            string queryInsert = @"INSERT INTO adm.tag_type(tag_type_name,locked) 
                VALUES(@tagTypeName,@locked);
                SELECT SCOPE_IDENTITY() as TagTypeId;";
            long tagTypeId;
            using (SqlCommand command = new SqlCommand(queryInsert, connection))
            {
                command.Parameters.Add("@tagTypeName", SqlDbType.NVarChar).Value = tagType.TagTypeName;
                // New tag types are always created unlocked. No method here sets locked to true.
                command.Parameters.Add("@locked", SqlDbType.Bit).Value = false;
                tagTypeId = Convert.ToInt64(command.ExecuteScalar());
            }
            return tagTypeId;
        }

        public GetTagTypeByIdResponse GetTagTypeById(GetTagTypeByIdRequest request)
        {
            // Only 0 is rejected. A negative id passes the check and simply matches no row.
            if (request == null || request.TagTypeId == 0)
            {
                throw new ArgumentNullException("request");
            }
            GetTagTypeByIdResponse response;
            // Two result sets in one round trip: the type row, then its lookups.
            string query = @"SELECT t.tag_type_id,t.tag_type_name,t.locked 
                    FROM adm.tag_type t 
                    WHERE t.tag_type_id=@tagTypeId; 
                  SELECT l.tag_lookup_id,l.tag_lookup_value 
                    FROM adm.tag_lookup l
                    WHERE l.tag_type_id=@tagTypeId;";
            try
            {
                using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        command.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = request.TagTypeId;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            response = new GetTagTypeByIdResponse();
                            if (reader.Read())
                            {
                                // locked is selected but not read, so the returned TagType keeps
                                // its default Locked value.
                                response.TagTypeItem = new TagType();
                                response.TagTypeItem.TagTypeId = reader.GetInt64(reader.GetOrdinal("tag_type_id"));
                                response.TagTypeItem.TagTypeName = reader.GetString(reader.GetOrdinal("tag_type_name"));
                            }
                            // Lookups are read only when the type row was found. For an unknown
                            // id, TagTypeItem stays null. A found type with no lookups gets an
                            // empty list.
                            if (reader.NextResult() && response.TagTypeItem != null)
                            {
                                response.TagTypeItem.LookUpItems = new List<TagLookUpItem>();
                                while (reader.Read())
                                {
                                    TagLookUpItem item = new TagLookUpItem();
                                    item.LookUpId = reader.GetInt64(reader.GetOrdinal("tag_lookup_id"));
                                    item.LookUpValue = reader.GetString(reader.GetOrdinal("tag_lookup_value"));
                                    response.TagTypeItem.LookUpItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        public DeleteTagTypeResponse DeleteTagType(DeleteTagTypeRequest request)
        {
            if (request == null || request.TagTypeId == 0)
            {
                throw new ArgumentNullException("request");
            }
            var response = new DeleteTagTypeResponse();
            // A locked type is kept: the delete matches no row and no error is raised.
            string query = @"DELETE FROM adm.tag_type WHERE tag_type_id=@tagTypeId AND locked='False'";
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = request.TagTypeId;
                    command.ExecuteNonQuery();
                }
            }
            // The requested id is echoed whether or not a row was deleted.
            response.TagTypeId = request.TagTypeId;
            return response;
        }

        public SaveTagLookUpResponse SaveTagLookUp(SaveTagLookUpRequest request)
        {
            if (request == null || request.LookUpItem == null || string.IsNullOrEmpty(request.LookUpItem.LookUpValue))
            {
                throw new ArgumentNullException("request");
            }
            SaveTagLookUpResponse response = new SaveTagLookUpResponse();
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                // LookUpId 0 inserts under request.TagTypeId. Any other id updates that lookup's
                // value and leaves its tag type unchanged, so TagTypeId is not used on that path.
                if (request.LookUpItem.LookUpId == 0)
                {
                    response.TagLookUpItemId = InsertLookUpValue(request.LookUpItem, request.TagTypeId, connection);
                }
                else
                {
                    response.TagLookUpItemId = UpdateLookUpValue(request.LookUpItem, connection);
                }
            }
            return response;
        }

        /// <summary>
        /// Does not check whether the owning type is locked. The trailing SELECT confirms the row
        /// exists, otherwise ItemNotFoundException is raised.
        /// </summary>
        private long UpdateLookUpValue(TagLookUpItem lookupItem, SqlConnection connection)
        {
            string queryOne = @"UPDATE adm.tag_lookup SET tag_lookup_value=@taglookupvalue
                    WHERE tag_lookup_id=@taglookupid;
                    SELECT tag_lookup_id FROM adm.tag_lookup
                    WHERE tag_lookup_id=@taglookupid";
            using (SqlCommand command = new SqlCommand(queryOne, connection))
            {
                command.Parameters.Add("@taglookupvalue", SqlDbType.NVarChar).Value = lookupItem.LookUpValue;
                command.Parameters.Add("@taglookupid", SqlDbType.BigInt).Value = lookupItem.LookUpId;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt64(reader.GetOrdinal("tag_lookup_id"));

                    }
                    else
                    {
                        throw new ItemNotFoundException("adm.tag_lookup", lookupItem.LookUpId);
                    }
                }
            }
        }

        public DeleteTagLookUpResponse DeleteTagLookUp(DeleteTagLookUpRequest request)
        {
            if (request == null || request.TagLookUpItemId == 0)
            {
                throw new ArgumentNullException("request");
            }
            var response = new DeleteTagLookUpResponse();
            // Removes only the one lookup row, whatever the locked state of its tag type.
            string query = @"DELETE FROM adm.tag_lookup WHERE tag_lookup_id=@tagLookupId";
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@tagLookupId", SqlDbType.BigInt).Value = request.TagLookUpItemId;
                    command.ExecuteNonQuery();
                }
            }
            // The requested id is echoed even when no row matched.
            response.TagLookUpItemId = request.TagLookUpItemId;
            return response;
        }


        /// <summary>
        /// Each tag goes through SaveTag, so each gets its own validation and its own connection.
        /// There is no shared transaction: a failing tag stops the loop, and earlier saves stay.
        /// New ids are not written back into the Tag objects. A null list throws
        /// NullReferenceException.
        /// </summary>
        public void SaveAllTags(List<Tag> tags)
        {
            foreach (Tag item in tags)
            {
                SaveTagRequest request = new SaveTagRequest();
                request.Tag = item;
                var response = SaveTag(request);
            }
        }
        public SaveTagResponse SaveTag(SaveTagRequest request)
        {
            // The checks run in this order: tag data, then label, then type id. When several
            // fields are invalid, only the first problem is reported.
            if (request == null || request.Tag == null || string.IsNullOrEmpty(request.Tag.TagData))
            {
                throw new ArgumentNullException("tagdata");
            }
            if (string.IsNullOrEmpty(request.Tag.Label))
            {
                throw new ArgumentNullException("label");
            }
            // Only 0 is refused here. Whether the type exists is left to the database.
            if (request.Tag.TagTypeId == 0)
            {
                throw new ArgumentException("value not allowed", "tagtypeid");
            }
            SaveTagResponse response = new SaveTagResponse();
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                // TagId 0 inserts; any other value updates.
                if (request.Tag.TagId == 0)
                {
                    response.TagId = InsertTag(request.Tag, connection);
                }
                else
                {
                    response.TagId = UpdateTag(request.Tag, connection);
                }
            }
            return response;
        }

        private long UpdateTag(Tag tag, SqlConnection connection)
        {
            // Data, label and type are all overwritten, so an update can move a tag to another
            // type. The SELECT confirms that the id exists.
            string queryUpdate = @"UPDATE adm.tag SET tag_data=@tagData,
                    tag_label=@tagLabel,
                    tag_type_id=@tagTypeId
                    WHERE tag_id=@tagId;
                    SELECT tag_id FROM adm.tag
                    WHERE tag_id=@tagId";
            using (SqlCommand command = new SqlCommand(queryUpdate, connection))
            {
                command.Parameters.Add("@tagLabel", SqlDbType.NVarChar).Value = tag.Label;
                command.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = tag.TagTypeId;
                command.Parameters.Add("@tagData", SqlDbType.NVarChar).Value = tag.TagData;
                command.Parameters.Add("@tagId", SqlDbType.BigInt).Value = tag.TagId;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt64(reader.GetOrdinal("tag_id"));
                    }
                    else
                    {
                        throw new ItemNotFoundException("adm.tag", tag.TagId);
                    }
                }
            }
        }

        private long InsertTag(Tag tag, SqlConnection connection)
        {
            long id;
            string queryInsert = @"INSERT INTO adm.tag(tag_type_id,tag_label,tag_data) 
                 VALUES(@tagTypeId,@tagLabel,@tagData);
                  SELECT SCOPE_IDENTITY() as TagId;";
            using (SqlCommand command = new SqlCommand(queryInsert, connection))
            {
                command.Parameters.Add("@tagTypeId", SqlDbType.BigInt).Value = tag.TagTypeId;
                command.Parameters.Add("@tagLabel", SqlDbType.NVarChar).Value = tag.Label;
                command.Parameters.Add("@tagData", SqlDbType.NVarChar).Value = tag.TagData;
                id = Convert.ToInt64(command.ExecuteScalar());
            }
            return id;
        }

        public DeleteTagResponse DeleteTag(DeleteTagRequest request)
        {
            if (request == null || request.TagId == 0)
            {
                throw new ArgumentNullException("request");
            }
            DeleteTagResponse response = new DeleteTagResponse();
            // Deletes the tag whatever the locked state of its tag type.
            string query = @"DELETE FROM adm.tag WHERE tag_id=@tagId";
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.Add("@tagId", SqlDbType.BigInt).Value = request.TagId;
                    command.ExecuteNonQuery();
                }
            }
            response.TagId = request.TagId;
            return response;
        }

        #endregion

        public GetAllTagsResponse GetAllTags()
        {
            GetAllTagsResponse response;
            try
            {
                // The inner join drops tags that have no matching tag type row. tag_type_id is
                // table-qualified because both tables have that column. tag_type_name is selected
                // but not mapped into Tag.
                string query =
                    @"SELECT tag_id,tag_label,tag_data,adm.tag.tag_type_id, tag_type_name FROM adm.tag JOIN adm.tag_type ON adm.tag.tag_type_id=adm.tag_type.tag_type_id;";
                using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    response = new GetAllTagsResponse();
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        response.Tags = new List<Tag>();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                response.Tags.Add(new Tag
                                                      {
                                                          Label =
                                                              reader.GetString(reader.GetOrdinal("tag_label")),
                                                          TagTypeId =
                                                              reader.GetInt64(reader.GetOrdinal("tag_type_id")),
                                                          TagData = reader.GetString(reader.GetOrdinal("tag_data")),
                                                          TagId =
                                                              reader.GetInt64(reader.GetOrdinal("tag_id"))
                                                      });

                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return response;
        }

        /// <summary>
        /// Takes an int, which is bound as BigInt below.
        /// </summary>
        public GetAllTagsByTagTypeIdResponse GetAllTagsByTagTypeId(int tagTypeId)
        {
            // Only 0 is refused, and it is reported as ArgumentNullException.
            if (tagTypeId == 0)
            {
                throw new ArgumentNullException("tagTypeId");
            }
            GetAllTagsByTagTypeIdResponse response;
            string query = @"SELECT tag_type_id,tag_id,tag_label,tag_data 
                    FROM adm.tag 
                    WHERE tag_type_id=@tagTypeId;";
            try
            {
                using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        command.Parameters.Add("@tagtypeId", SqlDbType.BigInt).Value = tagTypeId;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            response = new GetAllTagsByTagTypeIdResponse();
                            while (reader.Read())
                            {
                                // Tags is created on the first row only, so a type with no tags
                                // yields Tags = null, whereas GetAllTags returns an empty list.
                                if (response.Tags == null)
                                {
                                    response.Tags = new List<Tag>();
                                }
                                response.Tags.Add(new Tag { Label = reader.GetString(reader.GetOrdinal("tag_label")), TagTypeId = reader.GetInt64(reader.GetOrdinal("tag_type_id")), TagData = reader.GetString(reader.GetOrdinal("tag_data")), TagId = reader.GetInt64(reader.GetOrdinal("tag_id")) });
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return response;

        }

        public GetTagByIdResponse GetTagById(GetTagByIdRequest request)
        {
            if (request == null || request.TagId == 0)
            {
                throw new ArgumentNullException("request");
            }
            GetTagByIdResponse response;
            string query = @"SELECT tag_type_id,tag_id,tag_label,tag_data 
                    FROM adm.tag 
                    WHERE tag_id=@tagId;";
            try
            {
                using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {

                        command.Parameters.Add("@tagId", SqlDbType.BigInt).Value = request.TagId;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            response = new GetTagByIdResponse();
                            // An unknown id leaves Tag null rather than throwing.
                            if (reader.Read())
                            {
                                response.Tag = new Tag();
                                response.Tag.TagTypeId = reader.GetInt64(reader.GetOrdinal("tag_type_id"));
                                response.Tag.Label = reader.GetString(reader.GetOrdinal("tag_label"));
                                response.Tag.TagData = reader.GetString(reader.GetOrdinal("tag_data"));
                                response.Tag.TagId = reader.GetInt64(reader.GetOrdinal("tag_id"));
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return response;

        }
    }
}
