/*
 * Shows the change history of one composition column in a popup. Query-string values name the
 * column, its displayed value, a rule and a rule version. When cvid and bucketid also parse as
 * numbers, the page binds that column's override audits and then explains where the value comes
 * from: a conditional rule laid out in a read-only grid, a fixed value, a function, or the plain
 * source attribute. The navigation bar holds the grids and labels in fixed groups, 0 for
 * overwrites, 1 for overrides and 2 for rule details, so every lookup depends on that group order.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TALLENEX.GalveVo.Presentation.Helpers;
using TALLENEX.GalveVo.Service.Composition.LogicRules;
using TALLENEX.GalveVo.Service.Override;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using TALLENEX.GalveVo.Framework.LogicEngine;
using TALLENEX.GalveVo.Framework.ContractModel.Override.DataTypes;
using System.Collections.Generic;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Service.Composition;
using DevExpress.Web.ASPxEditors;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.GalveVo.UI
{
    public partial class popOverwriteHistory : BasePage
    {
        private ASPxGridView GetOverwritesHistoryGrid()
        {
            // Group 0 holds the overwrite history; the ID passed to FindControl must match the
            // control in that group.
            return (ASPxGridView)navDetails.Groups[0].FindControl("grdOverwriteHistory");
        }



        private ASPxGridView GetRuleDetailsGrid()
        {
            // Group 2 holds the rule-detail grid and both detail labels, which the next two
            // helpers also read.
            return (ASPxGridView)navDetails.Groups[2].FindControl("grdRuleDetails");
        }
        private ASPxLabel GetRuleDetailLabel()
        {
            return (ASPxLabel)navDetails.Groups[2].FindControl("lblRuleDetails");
        }
        private ASPxLabel GetRuleTypeLabel()
        {
            return (ASPxLabel)navDetails.Groups[2].FindControl("lblRuleType");
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            ASPxGridView grdOverwritesHistory = GetOverwritesHistoryGrid();
            ASPxGridView grdOverridesHistory = navDetails.Groups[1].FindControl("grdOverrideHistory") as ASPxGridView;
            ASPxLabel lblDetail = GetRuleDetailLabel();
            ASPxLabel lblDetailType = GetRuleTypeLabel();
            // Both detail labels are cleared on every request, so only what this request finds is
            // shown.
            lblDetail.Text = string.Empty;
            lblDetailType.Text = string.Empty;

            string columnName = Request.QueryString["colname1"];
            string ruleId = Request.QueryString["ruleId"];
            string val = Request.QueryString["val"];
            string ruleVersionId = Request.QueryString["ruleVersionId"];
            // int.Parse needs ruleId and ruleVersionId in the query as whole numbers; a missing or
            // non-numeric value throws before anything is bound.
            int iRuleId = int.Parse(ruleId);
            int iRuleVersionId = int.Parse(ruleVersionId);
            lblSelectedField.Text = columnName;
            lblValue.Text = val;

            // These stay at -1 unless the branch below runs, which happens only when both query
            // values are present, the column name is non-empty and both parse as long.
            long cvid = -1;
            long bucketId = -1;

            if (Request.QueryString["cvid"] != null && Request.QueryString["bucketid"] != null && !string.IsNullOrEmpty(columnName))
            {
                if (long.TryParse(Request.QueryString["cvid"], out cvid) && long.TryParse(Request.QueryString["bucketid"], out bucketId))
                {
                    GetColumnOverrideResponse response = CompositionViewAudit.GetOverrideAudits(cvid, bucketId, columnName);
                    if (grdOverridesHistory != null)
                    {
                        grdOverridesHistory.KeyFieldName = "OverrideId";
                        grdOverridesHistory.DataSource = response.Overrides;
                        grdOverridesHistory.DataBind();
                    }
                    CompositionRuleHelper ruleHelper = new CompositionRuleHelper();
                    CompositionService compService = new CompositionService();
                    // The column is taken from the rule version named in the query and matched by
                    // exact name. If that version has no such column, the early return also skips
                    // the first-load row expansion at the end of Page_Load.
                    CompositionRule ruleVersion = ruleHelper.GetCompositionRuleByVersionedRuleId(iRuleVersionId);
                    CompositionRuleColumn column = ruleVersion.Columns.Where(c => c.Name == columnName).FirstOrDefault();
                    if (column == null)
                        return;
                    // A column counts as derived when its rule entry has a positive RuleId or when
                    // an override audit exists; otherwise only its attribute label is shown.
                    if ((column.ColumnRuleEntry.RuleId > 0) || (response != null && response.OverrideId != null)) // This column is either a function or an overwrite rule
                    {
                        DDLService ddlService = new DDLService();
                        // SimpleDataAccess wraps the DDL service's own connection and is disposed
                        // when the using block ends.
                        using (SimpleDataAccess sda = new SimpleDataAccess((System.Data.SqlClient.SqlConnection)ddlService.DataContext.Connection))
                        {



                            // The composition_view_description entity of the adm schema tells the
                            // lookup below where stored composition values are described.
                            TM.Framework.DDL.Entity compViewDescriptionEntity = ddlService.Schemas["adm"].Entities["composition_view_description"];


                            int? overwriteRuleVersionId;
                            // An override wins: the rule id comes from the first override entry.
                            // Otherwise the rule version stored for this composition value and
                            // column is looked up, and it may come back null, which leaves the
                            // labels empty.
                            if (response != null && response.OverrideId != null)
                            {
                                overwriteRuleVersionId = response.Overrides.FirstOrDefault().OverrideRuleId;
                                
                            }
                            else
                            {
                                overwriteRuleVersionId = compService.GetCompositionValueRuleVersionId(cvid, columnName, compViewDescriptionEntity, sda); // Am I a function?
                            }

                            if (overwriteRuleVersionId != null)
                            {
                                ASPxGridView grdRuleDetails = GetRuleDetailsGrid();

                                LogicEngineAdmin leAdmin = new LogicEngineAdmin(DDLService.GetDefaultConnectionString());
                                LogicRule lg;
                                // The id means something different on each branch, so the matching
                                // lookup is used: an override supplies an alternate id, while the
                                // stored value supplies a version id.
                                if (response != null && response.OverrideId != null)
                                {
                                    lg = leAdmin.GetRuleByAlternateId(overwriteRuleVersionId.Value);
                                }
                                else
                                {
                                    lg = leAdmin.GetRuleByVersionId(overwriteRuleVersionId.Value);
                                }
                                // Only conditional rules use the detail grid; fixed values and
                                // every other rule type hide it and fill the labels instead.
                                switch (lg.RuleType)
                                {
                                    case RuleType.Conditional:
                                        lblDetailType.Text = "Rule: ";
                                        lblDetail.Text = lg.Label;
                                        // The rule id from the query becomes the parent id of
                                        // every detail row.
                                        DisplayConditionalRuleDetails(iRuleId, grdRuleDetails, lg);
                                        grdRuleDetails.Visible = true;
                                        break;
                                    case RuleType.Literal:
                                        grdRuleDetails.Visible = false;
                                        lblDetailType.Text = "Fixed Value: ";
                                        lblDetail.Text = "";
                                        break;
                                    default:
                                        grdRuleDetails.Visible = false;
                                        lblDetailType.Text = "Function: ";
                                        // Functions are described by the column's rule entry text,
                                        // not by the label of the loaded rule.
                                        lblDetail.Text = column.ColumnRuleEntry.ToString();
                                        break;
                                }
                            }
                        }
                    }
                    else // An unmodified attribute
                    {
                        lblDetailType.Text = "Attribute name: ";
                        lblDetail.Text = column.AttributeLabel;
                    }
                }
            }
            // Only on first load: each history grid is collapsed, then the first row whose column
            // name equals the queried column is expanded. ToString on the row value needs a
            // non-null value in every row it reaches.
            if (!Page.IsPostBack)
            {
                grdOverwritesHistory.CollapseAll();
                for (int i = 0; i < grdOverwritesHistory.VisibleRowCount; i++)
                {

                    if (grdOverwritesHistory.GetRowValues(i, "ColumnName").ToString() == columnName)
                    {
                        grdOverwritesHistory.ExpandRow(i);
                        break;
                    }

                }
                grdOverridesHistory.CollapseAll();
                for (int i = 0; i < grdOverridesHistory.VisibleRowCount; i++)
                {

                    if (grdOverridesHistory.GetRowValues(i, "TargetAttributeName").ToString() == columnName)
                    {
                        grdOverridesHistory.ExpandRow(i);
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Turns a conditional rule into one RuleBuilder row per condition, each keeping its first
        /// true and false actions, both action lists and both return rules. A final else row
        /// carries the default return rule and first default action. Row ids count up from 0 and
        /// the else row takes the next one, so a rule with 2 conditions gives rows 0 and 1 and else
        /// row 2.
        /// </summary>
        private static void DisplayConditionalRuleDetails(int ruleId, ASPxGridView grdRuleDetails, LogicRule lg)
        {
            ConditionalRule rule = new ConditionalRule(lg);
            int ruleDetailId = 0;
            List<RuleBuilder> ruleCols = new List<RuleBuilder>();
            foreach (ConditionRuleCondition condition in rule.Conditions)
            {
                RuleBuilder ruleColDetail = new RuleBuilder();

                if (condition.TrueActions.Count > 0)
                {
                    ruleColDetail.FirstTrueAction = condition.TrueActions[0];
                }
                if (condition.FalseActions.Count > 0)
                {
                    ruleColDetail.FirstFalseAction = condition.FalseActions[0];
                }
                ruleColDetail.ConditionRule = condition.ConditionRule;
                ruleColDetail.ElseDefault = false;
                ruleColDetail.ParentID = ruleId;
                ruleColDetail.TrueReturnRule = condition.TrueReturnRule;
                ruleColDetail.TrueActions = condition.TrueActions;
                ruleColDetail.FalseReturnRule = condition.FalseReturnRule;
                ruleColDetail.FalseActions = condition.FalseActions;
                // The rule's Scopes list is emptied on every pass through the loop; only the
                // conditions drive the rows.
                rule.Scopes.Clear();
                ruleColDetail.RuleID = ruleDetailId;
                ruleCols.Add(ruleColDetail);
                ruleDetailId++;

            }

            // The default branch is stored in the true-side fields, and ElseDefault marks it as
            // the else row.
            RuleBuilder defaultRuleColDetail = new RuleBuilder();
            defaultRuleColDetail.TrueReturnRule = rule.DefaultReturnRule;
            if (rule.DefaultActions.Count > 0)
            {
                defaultRuleColDetail.FirstTrueAction = rule.DefaultActions[0];
            }
            defaultRuleColDetail.ParentID = ruleId;
            defaultRuleColDetail.ElseDefault = true;
            defaultRuleColDetail.RuleID = ruleDetailId;
            ruleCols.Add(defaultRuleColDetail);

            grdRuleDetails.DataSource = ruleCols;


            // Existing columns are replaced by one column whose item template renders each
            // RuleBuilder read-only; the data source is already set, and DataBind runs only once
            // that column is in place.
            grdRuleDetails.Columns.Clear();
            GridViewDataColumn col = new GridViewDataColumn();
            RuleBuilderTemplateReadOnly contTmp = new RuleBuilderTemplateReadOnly(grdRuleDetails);
            col.DataItemTemplate = contTmp;
            grdRuleDetails.Columns.Add(col);
            grdRuleDetails.DataBind();
        }
    }
}
