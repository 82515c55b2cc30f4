/*
 * Runs against a live SQL Server database reached through the default DDL connection string. Each
 * test opens one connection, builds a MappingRuleGroup under a GUID-based name, saves it twice,
 * then checks the stored rows by direct SQL. A finally block deletes everything stored under that
 * name, and for the second test also under that rule id. GroupIds reads back every row id under a
 * group name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Mapping.LogicRules;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.Service.Mapping.Tests
{
    /// <summary>
    /// Rule groups in the GalveVo database (adm.rule_group, adm.rule_group_assigment): stubs/SqlServer/start.sh and
    /// database/create.sh must have run. Each test names its own group.
    /// </summary>
    public class RuleGroupTests
    {
        // Each save replaces the group's row by a new one, whose id the group then holds.
        [Fact]
        public void GroupSavedTwiceIsStoredOnceUnderItsNewId()
        {
            // A fresh name per run lets cleanup delete by name without touching other groups.
            string name = "g" + Guid.NewGuid().ToString("N");
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                try
                {
                    var group = new MappingRuleGroup(connection) { RuleGroupName = name };
                    group.SaveMappingRuleGroup();
                    // The second save is the case under test: exactly one row must remain, with
                    // the id this save set.
                    group.SaveMappingRuleGroup();

                    // GroupIds returns every row with this name, so a row left by the first save
                    // would give two ids.
                    Assert.Equal(new[] { group.RuleGroupId }, GroupIds(connection, name));
                }
                finally
                {
                    // Deleting by name removes every row saved under it, even when the assertion
                    // above failed.
                    using (var command = new SqlCommand("delete from adm.rule_group where rule_group_name = @name", connection))
                    {
                        command.Parameters.AddWithValue("@name", name);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        // A saved group's rules are found under it alone, not also under the group row the save replaced.
        [Fact]
        public void RuleOfAGroupSavedTwiceIsFoundInThatGroup()
        {
            string name = "g" + Guid.NewGuid().ToString("N");
            // Random.Next excludes its upper bound, so the id lies between 1,000,000 and
            // int.MaxValue - 1.
            long ruleId = new Random().Next(1000000, int.MaxValue);
            using (var connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            {
                connection.Open();
                try
                {
                    var group = new MappingRuleGroup(connection) { RuleGroupName = name };
                    group.AddRuleId(ruleId);
                    group.SaveMappingRuleGroup();
                    group.SaveMappingRuleGroup();

                    Assert.Equal(group.RuleGroupId, MappingRuleGroup.FindRuleGroupByRuleId(ruleId, connection).RuleGroupId);
                }
                finally
                {
                    // Both deletes go in one batch, assignments before the groups they point to.
                    using (var command = new SqlCommand("delete from adm.rule_group_assigment where rule_id = @rule delete from adm.rule_group where rule_group_name = @name", connection))
                    {
                        command.Parameters.AddWithValue("@rule", ruleId);
                        command.Parameters.AddWithValue("@name", name);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static List<long> GroupIds(SqlConnection connection, string name)
        {
            var ids = new List<long>();
            using (var command = new SqlCommand("select rule_group_id from adm.rule_group where rule_group_name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", name);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Convert.ToInt64 reads the column value whether it comes back as int or
                        // bigint.
                        ids.Add(Convert.ToInt64(reader[0]));
                    }
                }
            }
            return ids;
        }
    }
}
