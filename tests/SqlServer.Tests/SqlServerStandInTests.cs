using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace SqlServerStandIn.Tests
{
    /// <summary>
    /// Talks to the SQL Server stand-in on 127.0.0.1:1433 through System.Data.SqlClient, as the project's code does.
    /// stubs/SqlServer/start.sh must have run; without the stand-in every test fails with that advice.
    /// </summary>
    public class SqlServerStandInTests
    {
        private const string Database = "SqlServerStandInTests";

        private static string ConnectionString(string database)
        {
            return "Data Source=127.0.0.1;Initial Catalog=" + database + ";User ID=galvevo;Password=any;Connect Timeout=5;Pooling=false";
        }

        private static SqlConnection Open()
        {
            using (SqlConnection master = new SqlConnection(ConnectionString("master")))
            {
                try
                {
                    master.Open();
                }
                catch (SqlException e)
                {
                    throw new InvalidOperationException("The SQL Server stand-in does not answer on 127.0.0.1:1433; run stubs/SqlServer/start.sh first. (" + e.Message + ")", e);
                }
                Run(master, "IF DB_ID(N'" + Database + "') IS NULL CREATE DATABASE [" + Database + "]");
            }
            SqlConnection connection = new SqlConnection(ConnectionString(Database));
            connection.Open();
            return connection;
        }

        private static void Run(SqlConnection connection, string sql)
        {
            using (SqlCommand command = new SqlCommand(sql, connection))
                command.ExecuteNonQuery();
        }

        [Fact]
        public void TableRoundTripWithParameters()
        {
            using (SqlConnection connection = Open())
            {
                Run(connection, "IF OBJECT_ID(N'[dbo].[round_trip]') IS NOT NULL DROP TABLE [dbo].[round_trip]");
                Run(connection, @"CREATE TABLE [dbo].[round_trip] (
                    [id] [int] IDENTITY(1,1) NOT NULL,
                    [Name] [nvarchar](50) NOT NULL,
                    [amount] [decimal](10, 2) NULL,
                    [created] [datetime] NOT NULL,
                    [active] [bit] NOT NULL,
                    CONSTRAINT [PK_round_trip] PRIMARY KEY CLUSTERED ([id] ASC)) ON [PRIMARY]");

                DateTime created = new DateTime(2021, 3, 4, 5, 6, 7, 123);
                int id;
                using (SqlCommand insert = new SqlCommand("INSERT INTO [dbo].[round_trip] ([Name], amount, created, active) VALUES (@name, @amount, @created, @active) SELECT SCOPE_IDENTITY()", connection))
                {
                    insert.Parameters.AddWithValue("@name", "Zürich 'quoted'");
                    insert.Parameters.Add("@amount", SqlDbType.Decimal).Value = DBNull.Value;
                    insert.Parameters.Add("@created", SqlDbType.DateTime).Value = created;
                    insert.Parameters.AddWithValue("@active", true);
                    id = Convert.ToInt32(insert.ExecuteScalar());
                }
                using (SqlCommand update = new SqlCommand("UPDATE dbo.round_trip SET amount = @amount WHERE id = @id AND active = 1", connection))
                {
                    update.Parameters.AddWithValue("@amount", 12.5m);
                    update.Parameters.AddWithValue("@id", id);
                    Assert.Equal(1, update.ExecuteNonQuery());
                }
                using (SqlCommand select = new SqlCommand("SELECT TOP 1 [id], [name], [amount], [created], [active] FROM [dbo].[round_trip] WHERE [name] = @name", connection))
                {
                    select.Parameters.AddWithValue("@name", "Zürich 'quoted'");
                    using (SqlDataReader reader = select.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal(id, reader.GetInt32(0));
                        Assert.Equal("Name", reader.GetName(1));
                        Assert.Equal("Zürich 'quoted'", reader.GetString(1));
                        Assert.Equal(12.5m, reader.GetDecimal(2));
                        Assert.Equal(created, reader.GetDateTime(3));
                        Assert.True(reader.GetBoolean(4));
                        Assert.False(reader.Read());
                    }
                }
            }
        }

        [Fact]
        public void StoredProcedureAnswersOutputParameterAndReturnValue()
        {
            using (SqlConnection connection = Open())
            {
                Run(connection, "IF OBJECT_ID(N'dbo.add_numbers') IS NOT NULL DROP PROCEDURE dbo.add_numbers");
                Run(connection, @"CREATE PROCEDURE dbo.add_numbers
                    @first int,
                    @second int = 10,
                    @total bigint OUTPUT
                AS
                BEGIN
                    SET NOCOUNT ON
                    DECLARE @i int = 0
                    SET @total = @first
                    WHILE @i < @second
                    BEGIN
                        SET @total = @total + 1
                        SET @i = @i + 1
                    END
                    IF @total > 100
                        RETURN 2
                    RETURN 1
                END");
                using (SqlCommand command = new SqlCommand("dbo.add_numbers", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@first", SqlDbType.Int).Value = 95;
                    SqlParameter total = command.Parameters.Add("@total", SqlDbType.BigInt);
                    total.Direction = ParameterDirection.Output;
                    SqlParameter result = command.Parameters.Add("@result", SqlDbType.Int);
                    result.Direction = ParameterDirection.ReturnValue;
                    command.ExecuteNonQuery();
                    Assert.Equal(105L, total.Value);
                    Assert.Equal(2, result.Value);
                }
            }
        }

        [Fact]
        public void UnknownTableGivesSqlServerErrorNumber()
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand("SELECT * FROM dbo.no_such_table WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("@id", 1);
                SqlException e = Assert.Throws<SqlException>(() => command.ExecuteScalar());
                Assert.Equal(208, e.Number);
                Assert.Contains("no_such_table", e.Message);
            }
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRowAndRaiserrorReachesTheClient()
        {
            using (SqlConnection connection = Open())
            {
                Run(connection, "IF OBJECT_ID('dbo.tx_rows') IS NULL CREATE TABLE dbo.tx_rows (id int NOT NULL)");
                Run(connection, "DELETE FROM dbo.tx_rows");
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    new SqlCommand("INSERT dbo.tx_rows (id) VALUES (1)", connection, transaction).ExecuteNonQuery();
                    transaction.Rollback();
                }
                Assert.Equal(0, (int)new SqlCommand("SELECT COUNT(*) FROM dbo.tx_rows", connection).ExecuteScalar());

                SqlException e = Assert.Throws<SqlException>(() => Run(connection, "IF NOT EXISTS (SELECT * FROM dbo.tx_rows) RAISERROR('no rows in %s', 16, 1, 'tx_rows')"));
                Assert.Equal(50000, e.Number);
                Assert.Equal("no rows in tx_rows", e.Errors[0].Message);
            }
        }

        [Fact]
        public void BatchWithTempTableTableVariableAndTryCatchRuns()
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand(@"
                DECLARE @t TABLE (k int NOT NULL, v nvarchar(10) NULL)
                INSERT INTO @t (k, v) VALUES (1, N'a'), (2, NULL)
                SELECT k, ISNULL(v, 'none') AS v INTO #copy FROM @t
                DECLARE @error int
                BEGIN TRY
                    SELECT 1 / 0
                END TRY
                BEGIN CATCH
                    SET @error = ERROR_NUMBER()
                END CATCH
                SELECT TOP (1) c.v + '-' + CONVERT(nvarchar(10), @error) AS answer FROM #copy c WHERE c.k = 2 ORDER BY c.k", connection))
            {
                Assert.Equal("none-8134", command.ExecuteScalar());
            }
        }

        // T-SQL forms the project's statements use (run against database/schema/10_rules_matching.sql).

        [Fact]
        public void NvarcharComparedWithIntIsConvertedToInt()
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand(@"
                CREATE TABLE #guard (value nvarchar(256) NOT NULL)
                INSERT INTO #guard (value) VALUES (N'2'), (N'5')
                SELECT g.value FROM #guard g WHERE g.value IN (SELECT @role) AND @role = g.value", connection))
            {
                command.Parameters.AddWithValue("@role", 5);
                Assert.Equal("5", command.ExecuteScalar());
            }
        }

        [Fact]
        public void IsNullAndCoalesceOfBitColumnTakeZeroAsFalse()
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand(@"
                CREATE TABLE #template (id int NOT NULL, inactive bit NULL)
                INSERT INTO #template (id, inactive) VALUES (1, NULL), (2, 1), (3, 0)
                SELECT COUNT(*) FROM #template WHERE COALESCE(inactive,0) = 0 AND isnull(inactive,0) = @returnInactive", connection))
            {
                command.Parameters.AddWithValue("@returnInactive", false);
                Assert.Equal(2, command.ExecuteScalar());
            }
        }

        [Fact]
        public void UpdateOfTableAliasedInFromChangesJoinedRowsOnly()
        {
            using (SqlConnection connection = Open())
            {
                Run(connection, @"IF OBJECT_ID('dbo.update_matches') IS NULL CREATE TABLE dbo.update_matches (rule_id int NOT NULL, active bit NOT NULL)
                    IF OBJECT_ID('dbo.update_rules') IS NULL CREATE TABLE dbo.update_rules (rule_id int NOT NULL, enabled bit NOT NULL)
                    DELETE FROM dbo.update_matches
                    DELETE FROM dbo.update_rules
                    INSERT INTO dbo.update_rules (rule_id, enabled) VALUES (1, 0), (2, 1)
                    INSERT INTO dbo.update_matches (rule_id, active) VALUES (1, 1), (2, 1)");
                using (SqlCommand update = new SqlCommand(@"UPDATE dbo.update_matches SET active=0
                    FROM dbo.update_matches m JOIN dbo.update_rules r ON m.rule_id=r.rule_id
                    WHERE r.enabled='0' AND m.active <> '0'", connection))
                {
                    Assert.Equal(1, update.ExecuteNonQuery());
                }
                Assert.Equal(2, new SqlCommand("SELECT rule_id FROM dbo.update_matches WHERE active = 1", connection).ExecuteScalar());
            }
        }

        [Fact]
        public void TopAppliesToEachUnionBranch()
        {
            using (SqlConnection connection = Open())
            using (SqlCommand command = new SqlCommand(@"SELECT TOP 1 v FROM (VALUES (1), (2)) a (v)
                UNION ALL
                SELECT TOP 1 v FROM (VALUES (3), (4)) b (v)", connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                int sum = 0, rows = 0;
                while (reader.Read())
                {
                    sum += reader.GetInt32(0);
                    rows++;
                }
                Assert.Equal(2, rows);
                Assert.Equal(4, sum);
            }
        }

        [Fact]
        public void SqlVariantReturnsValueInItsBaseType()
        {
            using (SqlConnection connection = Open())
            {
                Run(connection, "CREATE TABLE #parameters (id int IDENTITY(1,1) NOT NULL, data sql_variant NULL)");
                foreach (object data in new object[] { (int)DayOfWeek.Friday, "rule name" })
                {
                    using (SqlCommand insert = new SqlCommand("INSERT INTO #parameters (data) VALUES (@data)", connection))
                    {
                        insert.Parameters.Add(new SqlParameter("@data", data));
                        insert.ExecuteNonQuery();
                    }
                }
                using (SqlDataReader reader = new SqlCommand("SELECT data FROM #parameters ORDER BY id", connection).ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(DayOfWeek.Friday, (DayOfWeek)reader.GetValue(0));
                    Assert.True(reader.Read());
                    Assert.Equal("rule name", reader.GetValue(0));
                }
            }
        }
    }
}
