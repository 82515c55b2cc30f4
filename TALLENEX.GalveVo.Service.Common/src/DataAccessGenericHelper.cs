/*
 * Runs ADO.NET commands, either stored procedures or SQL text, on a connection supplied by the
 * caller. The command-based methods open the connection when it is not open and leave it open
 * afterwards. GenericRetrieve maps reader rows onto objects through LoadObject, which uses
 * reflection to match DataFieldAttribute names to column names. The attributed GenericModify does
 * the reverse, turning those properties into procedure parameters. Other overloads take parallel
 * name and value arrays, or raw text. ProcedureExecutionTypeEnum decides whether a scalar result
 * comes back as a long; otherwise -1 is returned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.Collections;
using TALLENEX.GalveVo.Framework.ContractModel.Common;

namespace TALLENEX.GalveVo.Service.Common
{
    public static class DataAccessGenericHelper
    {
        /// <summary>
        /// Includes non-public instance properties, so private or protected properties marked with
        /// DataFieldAttribute also take part in loading and in parameter building. Static
        /// properties are never mapped.
        /// </summary>
        static BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        ///  This represents the execution mode to be set
        /// before executing the procedure (to execute a stored procedure).
        /// </summary>
        public enum ProcedureExecutionTypeEnum
        {
            /// <summary>
            /// Represents DbCommand.ExecuteNonQuery()
            /// </summary>
            ExecuteNonQuery,
            /// <summary>
            /// Represents DbCommand.ExecuteScalare()
            /// </summary>
            ExecuteScalar
        }

        /// <summary>
        /// This generic method is used to load a single object or a collection of objects by 
        /// executing a stored proc using ADO.NET data objects.
        /// This method will automatically match a column name in an underlying data reader against 
        /// any object property (using a custom attribute) and will set the value.
        /// </summary>
        /// <param name="obj">
        ///		The object reference that this method will fill is the stored proc execution returns at least 
        ///     one row. Passing a reference as an ArrayList type indicates to this method that 
        ///     the caller wants to load a collection.
        /// </param>
        /// <param name="type">
        ///		This is the type of the obj parameter, passed seperately to handle the 
        ///     case when ALL object properties may not have a correspondiing column and vice-versa.
        /// </param>
        /// <param name="sproc">
        ///		This is  the name of the stored proc that will be executed.
        /// </param>
        /// <param name="paramName">
        ///		This is an array of input parameter names of the stored proc.
        /// </param>
        /// <param name="paramValu">
        ///		This is an array of input parameter values of the stored proc; the order should
        ///     match that of the prameter names.
        /// </param>
        /// <param name="connection">
        ///		This is a reference to the inbound database connection.
        ///     This method assumes that this parameter will not be null.
        /// </param>
        public static void GenericRetrieve(object obj, Type type, string sproc, string[] paramName, object[] paramValu, SqlConnection connection)
        {
            // Null is rejected first because the runtime type of obj decides below whether one row
            // or every row is loaded.
            if (obj == null)
            {
                throw new System.ArgumentException("Please add object to load [ GenericLoader.Object ]");
            }
            // create a command object based on the stored proc name provided
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sproc;
                cmd.CommandType = CommandType.StoredProcedure;
                // A timeout of zero lets the procedure run with no client-side time limit.
                cmd.CommandTimeout = 0;
                if (paramName != null)
                {
                    // if there are input parameters that were passed in, add them to the command object
                    for (int i = 0; i < paramName.Length; i++)
                    {
                        string name = paramName[i];
                        object value = paramValu[i];
                        cmd.Parameters.AddWithValue(name, value);
                    }
                }
                // open the database connection or raise an exception
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // execute the data reader and load the data
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // reflectType is the runtime type of obj, while type is the element type used
                    // in collection mode. For a single object, reflectType, not type, is what
                    // LoadObject maps.
                    Type reflectType = obj.GetType();
                    if (obj is ICollection)
                    {
                        Type[] typeArgs = { type };
                        // The collection's runtime type must expose a public Add that accepts the
                        // element type, for example a List of T with type set to typeof(T). If no
                        // such Add is found, no rows are read, nothing is loaded and no error is
                        // raised.
                        MethodInfo addMeth = reflectType.GetMethod("Add", typeArgs);
                        if (addMeth != null)
                        {
                            while (reader.Read())
                            {
                                // Every row gets a fresh instance from the element type's
                                // parameterless constructor, so that constructor must exist. The
                                // instance is filled before it is added to the collection.
                                object targetObject = Activator.CreateInstance(type);
                                LoadObject(targetObject, type, reader);
                                object[] vals = { targetObject };
                                addMeth.Invoke(obj, vals);
                            }

                        }

                    }
                    else
                    {
                        // Single-object mode fills obj from the first row only and ignores any
                        // further rows. An empty result leaves obj unchanged.
                        if (reader.Read())
                        {
                            LoadObject(obj, reflectType, reader);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Follows the same loading rules as the stored-procedure overload. It runs sql as
        /// parameterless command text under the command's default timeout.
        /// </summary>
        public static void GenericRetrieve(object obj, Type type, string sql, SqlConnection connection)
        {
            if (obj == null)
            {
                throw new System.ArgumentException("Please add object to load [ GenericLoader.Object ]");
            }
            // create a command object based on the query provided
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;
                // open the database connection or raise an exception
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                // execute the data reader and load the data
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    Type reflectType = obj.GetType();
                    if (obj is ICollection)
                    {
                        Type[] typeArgs = { type };
                        MethodInfo addMeth = reflectType.GetMethod("Add", typeArgs);
                        if (addMeth != null)
                        {
                            while (reader.Read())
                            {
                                object targetObject = Activator.CreateInstance(type);
                                LoadObject(targetObject, type, reader);
                                object[] vals = { targetObject };
                                addMeth.Invoke(obj, vals);
                            }

                        }

                    }
                    else
                    {
                        if (reader.Read())
                        {
                            LoadObject(obj, reflectType, reader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This generic method is used to Create/Update/Delete using ADO.NET data objects.
        /// This method will automatically match a object property name against 
        /// any input paramater of the stored proc (using a custom attribute) and will get the value.
        /// </summary>
        /// <param name="obj">
        ///		The object reference 
        /// </param>
        /// <param name="type">
        ///		This is the type of the obj parameter, passed seperately to handle the 
        ///     case when ALL object properties may not have a correspondiing column and vice-versa.
        /// </param>
        /// <param name="sproc">
        ///		This is  the name of the stored proc that will be executed.
        /// </param>
        /// <param name="execMode">
        ///		Denoted Exec Operation on finding is ExecuteNonQuery or ExecuteScalar.
        /// </param>
        /// <param name="connection">
        ///		This is a reference to the inbound database connection.
        ///     This method assumes that this parameter will not be null.
        /// </param>
        /// <returns>
        ///     returns last inserted Id.
        /// </returns>
        public static long GenericModify(object obj, Type type, string sproc, ProcedureExecutionTypeEnum execMode, SqlConnection connection)
        {
            // The -1 survives only in ExecuteNonQuery mode, so a caller gets a meaningful id only
            // in ExecuteScalar mode.
            long rowID = -1;
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sproc;
                cmd.CommandType = CommandType.StoredProcedure;
                // The lock covers only the reading of property values, not execution. It excludes
                // only other code that locks the same instance, such as LoadObject.
                lock (obj) //lock object while reading its fields
                {
                    // Each DataFieldAttribute with AllowInsertUpdate set adds one parameter named
                    // after the attribute, so the procedure's parameter names must match those
                    // names. Attributes with AllowInsertUpdate false are left out.
                    foreach (PropertyInfo pi in type.GetProperties(bindingFlags))
                    {
                        Type att = typeof(DataFieldAttribute);
                        foreach (DataFieldAttribute df in pi.GetCustomAttributes(att, true))
                        {
                            if (df.AllowInsertUpdate)
                            {
                                string name = df.Name;
                                Object value = pi.GetValue(obj, null);
                                // Nulls become DBNull. A Char property holding '\0', the default
                                // char, is also sent as DBNull, so an unset char is stored as NULL
                                // rather than as a zero character.
                                if (value == null)
                                {
                                    value = DBNull.Value;
                                }
                                else
                                {
                                    if (pi.PropertyType.Name == "Char")
                                    {
                                        if (value.ToString() == "\0") value = DBNull.Value;
                                    }
                                }
                                cmd.Parameters.AddWithValue(name, value);
                            }
                        }

                    }

                }

                // open the database connection or raise an exception
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                //execute query.

                switch (execMode)
                {
                    case ProcedureExecutionTypeEnum.ExecuteNonQuery:
                        cmd.ExecuteNonQuery();
                        break;
                    case ProcedureExecutionTypeEnum.ExecuteScalar:
                        // Convert.ToInt64 turns a null scalar, from an empty result, into 0, while
                        // a DBNull scalar throws InvalidCastException. A decimal result is
                        // converted, so 42m becomes 42.
                        rowID = Convert.ToInt64(cmd.ExecuteScalar());
                        break;
                }
            }

            return rowID;
        }

        /// <summary>
        /// This generic method is used to Execute a stored proc by parameters
        /// using ADO.NET data objects.
        /// </summary>
        /// <param name="sproc">
        ///		This is  the name of the stored proc that will be executed.
        /// </param>
        /// <param name="paramName">
        ///		This is an array of input parameter names of the stored proc.
        /// </param>
        /// <param name="paramValu">
        ///		This is an array of input parameter values of the stored proc; the order should
        ///     match that of the prameter names.
        /// </param>
        /// <param name="connection">
        ///		This is a reference to the inbound database connection.
        ///     This method assumes that this parameter will not be null.
        /// </param>
        public static void GenericModify(string sproc, string[] paramName, object[] paramValu, SqlConnection connection)
        {
            // Always runs ExecuteNonQuery and returns nothing. The default command timeout
            // applies, and null values are passed unchanged rather than as DBNull.
            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sproc;
                cmd.CommandType = CommandType.StoredProcedure;
                if (paramName != null)
                {
                    // if there are input parameters that were passed in, add them to the command object
                    for (int i = 0; i < paramName.Length; i++)
                    {
                        string name = paramName[i];
                        object value = paramValu[i];
                        cmd.Parameters.AddWithValue(name, value);
                    }
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                //execute query.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This generic method is used to Execute a query using ADO.NET data objects.
        /// </summary>
        /// <param name="sql">
        ///		This is the query that will be executed.
        /// </param>
        /// <param name="connection">
        ///		This is a reference to the inbound database connection.
        ///     This method assumes that this parameter will not be null.
        /// </param>
        public static long GenericModify(string sql, string[] paramName, object[] paramValue, ProcedureExecutionTypeEnum execMode, SqlConnection connection)
        {
            // Returns -1 unless execMode is ExecuteScalar, in the same way as the attributed
            // overload.
            long rowID = -1;

            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandType = CommandType.Text;

                if (paramName != null)
                {
                    // if there are input parameters that were passed in, add them to the command object
                    for (int i = 0; i < paramName.Length; i++)
                    {
                        string name = paramName[i];
                        object value = null;
                        // In this overload null values are replaced with DBNull so they reach the
                        // query as SQL NULL parameters.
                        if (paramValue[i] == null)
                        {
                            value = DBNull.Value;
                        }
                        else
                        {
                            value = paramValue[i];
                        }
                        cmd.Parameters.AddWithValue(name, value);
                    }
                }

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                // check for exec mode ExecuteNonQuery or ExecuteScalar.
                switch (execMode)
                {
                    case ProcedureExecutionTypeEnum.ExecuteNonQuery:
                        cmd.ExecuteNonQuery();
                        break;
                    case ProcedureExecutionTypeEnum.ExecuteScalar:
                        rowID = Convert.ToInt64(cmd.ExecuteScalar());
                        break;
                }

            }
            return rowID;
        }

        /// <summary>
        /// Runs raw SQL text with no parameters. The zero timeout is set after the connection is
        /// opened, which still takes effect because it is read when the command executes.
        /// </summary>
        public static long GenericModify(string SQL, ProcedureExecutionTypeEnum execMode, SqlConnection connection)
        {
            long rowID = -1;

            using (SqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = SQL;
                cmd.CommandType = CommandType.Text;

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                cmd.CommandTimeout = 0;

                // check for exec mode ExecuteNonQuery or ExecuteScalar.
                switch (execMode)
                {
                    case ProcedureExecutionTypeEnum.ExecuteNonQuery:
                        cmd.ExecuteNonQuery();
                        break;
                    case ProcedureExecutionTypeEnum.ExecuteScalar:
                        rowID = Convert.ToInt64(cmd.ExecuteScalar());
                        break;
                }

            }
            return rowID;
        }

        /// <summary>
        /// Fills a DataTable from the result set that SQL returns rather than modifying data.
        /// SqlDataAdapter.Fill opens a closed connection itself and closes it again afterwards, so
        /// the connection's state is unchanged. The timeout is set to no limit before filling.
        /// </summary>
        public static DataTable GenericModify(string SQL, SqlConnection connection)
        {
            DataTable basketRecords = new DataTable();

            using (SqlDataAdapter adapter = new SqlDataAdapter(SQL, connection))
            {
                adapter.SelectCommand.CommandTimeout = 0;
                adapter.Fill(basketRecords);
            }

            return basketRecords;
        }

        /// <summary>
        /// Returns true whenever ExecuteNonQuery completes and never returns false. Any failure
        /// surfaces as a rethrown exception instead.
        /// </summary>
        public static bool GenericDelete(string SQL, bool isTxn, SqlConnection connection)
        {
            SqlTransaction transaction = null;
            try
            {
                using (SqlCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    cmd.CommandType = CommandType.Text;

                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                    // With isTxn set, the statement runs in its own transaction, which is
                    // committed right after execution. Without it, cmd.Transaction stays null and
                    // the statement commits on its own.
                    if (isTxn)
                    {
                        transaction = connection.BeginTransaction();
                    }

                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    if (isTxn)
                    {
                        transaction.Commit();
                    }
                    return true;
                }
            }
            catch (Exception Ex)
            {
                // In transactional mode the work is rolled back before the exception is rethrown.
                if (isTxn) transaction.Rollback();
                throw Ex;
            }
        }

        /// <summary>
        ///     This private method fills one instance of an entity object given an input data reader.
        /// </summary>
        /// <param name="obj">
        ///		The object reference that will have its properties filled
        /// </param>
        /// <param name="type">
        ///		This is the type of the input object
        /// </param>
        /// <param name="reader">
        ///		This is an initialized data reader 
        /// </param>
        private static void LoadObject(object obj, Type type, IDataRecord reader)
        {
            // Locks obj so the property writes do not interleave with GenericModify reading the
            // same instance under its lock.
            lock (obj)//lock object while reading its fields
            {
                // get the type and use reflection to obtain custom attributes.
                foreach (PropertyInfo pi in type.GetProperties(bindingFlags))
                {
                    Type att = typeof(DataFieldAttribute);
                    foreach (DataFieldAttribute df in pi.GetCustomAttributes(att, true))
                    {
                        // get the column name of the underlying data reader.
                        string name = df.Name;
                        // GetOrdinal throws IndexOutOfRangeException when a mapped column is
                        // missing from the result set. So every DataFieldAttribute on the type
                        // needs a matching column, including attributes used only for writes.
                        int column = reader.GetOrdinal(name);

                        // DBNull columns are skipped, so the property keeps the value it already
                        // had, which is its default on a new instance.
                        if (!reader.IsDBNull(column))
                        {
                            // set the object property value to the value from the reader.
                            Object value = reader.GetValue(column);
                            // Char and Char[] properties are converted from the value the reader
                            // returns. "A" becomes 'A' and "AB" becomes the array {'A','B'}.
                            // Convert.ToChar on a string longer than one character throws
                            // FormatException. Values for all other properties are assigned as
                            // returned, with no further conversion.
                            if (pi.PropertyType.Name == "Char")
                            {
                                value = Convert.ToChar(value);
                            }
                            if (pi.PropertyType.Name == "Char[]")
                            {
                                value = Convert.ToString(value).ToCharArray();
                            }
                            pi.SetValue(obj, value, null);
                        }
                    }
                }
            }
        }
    }
}
