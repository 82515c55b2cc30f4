/*
 * Reads, inserts and updates file distribution definitions through stored procedures, with
 * DataAccessGenericHelper mapping rows onto DistributionFileDefinition by its DataField
 * attributes. Each public method opens a SimpleDataAccess over the connection of the DDLService's
 * data context and disposes it when the call ends. Writes deal with the linked exception
 * distribution first: it is saved, cleared or deleted through
 * ExceptionDistributionDefinitionHelper. The resulting id is put on the file definition before
 * that definition is written.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TALLENEX.GalveVo.Service.Common;
using TALLENEX.TM.Framework.DDL;




namespace TALLENEX.GalveVo.Distribution.Helpers
{
    public class DistributionFileDefinitionHelper
    {

        /// <summary>
        /// Source of every connection this helper uses. The default constructor creates its own
        /// service; the other constructor takes one from the caller, and Update and Add hand it to
        /// the exception distribution helper.
        /// </summary>
        private DDLService _ddlService;

        public DistributionFileDefinitionHelper()
        { 
            this._ddlService = new DDLService();
        }
        
        public DistributionFileDefinitionHelper(DDLService ddlService)
        {
            this._ddlService = ddlService;
        }

        public List<DistributionFileDefinition> GetDistributionFileDefinitions()
        {

            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                List<DistributionFileDefinition> distribFileDefinitionList = new List<DistributionFileDefinition>();
                // Fills the list in place from a procedure that takes no parameters. The list
                // returned is the one created here, so it is never null.
                DataAccessGenericHelper.GenericRetrieve(distribFileDefinitionList, 
                    typeof(DistributionFileDefinition), 
                    "adm.sp_helper_distribution_get_FileDistributionDefinitions", 
                    null, 
                    null, 
                    da.Connection);
                return distribFileDefinitionList;
            }
   
        }

        public DistributionFileDefinition GetDistributionFileDefinitionById(long distribFileDefinitionId)
        {
            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                DistributionFileDefinition distribFileDefinition = new DistributionFileDefinition();
                string[] pNames = { "@file_distribution_id" };
                object[] pValues = { distribFileDefinitionId };
                // Populates the instance created above in place, and the caller gets that instance
                // back.
                DataAccessGenericHelper.GenericRetrieve(distribFileDefinition, 
                    typeof(DistributionFileDefinition), 
                    "adm.sp_helper_distribution_get_FileDistributionDefinition", 
                    pNames, pValues, da.Connection);

                return  distribFileDefinition;
            }
        }

        public void Update(DistributionFileDefinition distributionFileDefinition)
        {
            
           using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
           {
               bool removeExceptionDistribution = false;
               long exceptionDistributionId = Int64.Parse(distributionFileDefinition.ExceptionDistributionId.ToString());
               // Reading ExceptionDistribution here may load the linked definition by id through
               // the lazy getter. Its Delete flag is therefore read from that loaded or previously
               // cached object.
               if (exceptionDistributionId != 0 && distributionFileDefinition.ExceptionDistribution.Delete)
               {
                   // The setter on the next line then sets the id to null, so the definition is
                   // written with no exception distribution. exceptionDistributionId still holds
                   // the old id for the clean-up below.
                   distributionFileDefinition.ExceptionDistributionId = 0;
                   distributionFileDefinition.ExceptionDistribution = null;
                   removeExceptionDistribution = true;

               }
               ExceptionDistributionDefinitionHelper exceptionDistributionDefinitionH = 
                   new ExceptionDistributionDefinitionHelper(_ddlService);

               if(removeExceptionDistribution)
               {
                 // The definition is updated first so it no longer refers to the old exception
                 // distribution. Then that distribution's severities are cleared, and then its row
                 // is deleted by the old id.
                 DataAccessGenericHelper.GenericModify(distributionFileDefinition, 
                     typeof(DistributionFileDefinition), 
                     "adm.sp_helper_distribution_update_FileDistributionDefinition", 
                     DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, da.Connection);
                 exceptionDistributionDefinitionH.DistributionSeverityClear(exceptionDistributionId);
                 DataAccessGenericHelper.GenericDelete("DELETE FROM adm.exception_distribution WHERE exception_distribution_id = " + exceptionDistributionId.ToString(), false, da.Connection);

               }
               else
               {
                   // Saves the exception distribution when one is already linked or the caller
                   // attached severities. For example, id 0 with two severities on an object whose
                   // own id is 0 goes to Add, and the new id is stored. With neither condition
                   // met, the link is set to null, since with id 0 the getter returns an empty
                   // object with no severities.
                   if (exceptionDistributionId != 0 || (distributionFileDefinition.ExceptionDistribution != null && distributionFileDefinition.ExceptionDistribution.ExceptionSeverities != null && distributionFileDefinition.ExceptionDistribution.ExceptionSeverities.Count > 0))
                       distributionFileDefinition.ExceptionDistributionId = 
                           UpdateExceptionDistributionDefinition(distributionFileDefinition.ExceptionDistribution, 
                           exceptionDistributionDefinitionH);
                   else
                       distributionFileDefinition.ExceptionDistributionId = null;
                 DataAccessGenericHelper.GenericModify(distributionFileDefinition, 
                     typeof(DistributionFileDefinition), 
                     "adm.sp_helper_distribution_update_FileDistributionDefinition", 
                     DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteNonQuery, da.Connection);
               }
            }
       }

        /// <summary>
        /// Saves the exception distribution first when it has at least one severity. It then
        /// inserts the definition with ExecuteScalar and returns the value GenericModify gives
        /// back.
        /// </summary>
        public long Add(DistributionFileDefinition distributionFileDefinition)
        {

            using (SimpleDataAccess da = new SimpleDataAccess((SqlConnection)_ddlService.DataContext.Connection))
            {
                ExceptionDistributionDefinition exceptionDistributionDefinition = distributionFileDefinition.ExceptionDistribution;
                if (exceptionDistributionDefinition != null && exceptionDistributionDefinition.ExceptionSeverities != null)
                {
                    if (exceptionDistributionDefinition.ExceptionSeverities.Count > 0)
                    {
                        UpdateExceptionDistributionDefinition(exceptionDistributionDefinition, new ExceptionDistributionDefinitionHelper(_ddlService));
                        // The link is taken from the exception distribution object after saving,
                        // not from the value UpdateExceptionDistributionDefinition returns.
                        distributionFileDefinition.ExceptionDistributionId = exceptionDistributionDefinition.ExceptionDistributionId;
                    }
                    else
                    {
                        distributionFileDefinition.ExceptionDistributionId = null;
                    }
                }
                else
                {
                    distributionFileDefinition.ExceptionDistributionId = null;
                }
                //save Definition
                return DataAccessGenericHelper.GenericModify(distributionFileDefinition, 
                    typeof(DistributionFileDefinition), 
                    "adm.sp_helper_distribution_insert_FileDistributionDefinition",
                    DataAccessGenericHelper.ProcedureExecutionTypeEnum.ExecuteScalar,
                    da.Connection);
            }

            
        }

        /// <summary>
        /// Chooses update or insert by the object's own id. An id of 7 is updated and 7 is
        /// returned; an id of 0 or below is added, and the id Add returns is used instead.
        /// </summary>
        private static long UpdateExceptionDistributionDefinition(ExceptionDistributionDefinition exceptionDistribution, ExceptionDistributionDefinitionHelper exceptionDistributionDefinitionHelper)
        {
            long retresult = exceptionDistribution.ExceptionDistributionId;
            if (exceptionDistribution.ExceptionDistributionId > 0)
                exceptionDistributionDefinitionHelper.Update(exceptionDistribution);
            else
                retresult = exceptionDistributionDefinitionHelper.Add(exceptionDistribution);

            return retresult;
        }

    }
}
