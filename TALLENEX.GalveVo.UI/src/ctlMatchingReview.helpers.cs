/*
 * Data holders for the matching review control and a grid template that renders a per-row action
 * link. LightMatchingRule, LightMatchRule and LightBucketRow carry rule, match-rule and bucket
 * values; GridCellStaticLinkTemplate writes an anchor whose click calls a client-side function
 * with the row's key.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using TALLENEX.GalveVo.UI;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using TALLENEX.GalveVo.Framework.ContractModel.Common;
using System.Web.UI;

namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// Marked serializable so instances can be kept in state stores that serialize objects, such as
    /// out-of-process session state.
    /// </summary>
    [Serializable]
    public class LightMatchingRule
    {
        public long Id { get; set; }
        public long RuleId { get; set; }
        public string RuleName { get; set; }
        public string RuleLabel { get; set; }
        public string RuleDescription { get; set; }
        public int RuleType { get; set; }
        public long RuleVersionId { get; set; }
        public long EntityId { get; set; }
        /// <summary>
        /// A public field rather than a property, with no initializer, so it is null until
        /// assigned.
        /// </summary>
        public List<string> Keywords;
        public string EntityName { get; set; }
        public string EntityLabel { get; set; }
        public long SchemaId { get; set; }
        public string SchemaName { get; set; }
        public long ParentId { get; set; }
        public List<LightAttribute> Attributes { get; set; }
        public List<long> Scope { get; set; }
    }

    public class LightMatchRule : IdNameLabel
    {
        public int RuleType { get; set; }
        public long RuleVersionId { get; set; }
        public LightEntity Entity { get; set; }
        public string Note { get; set; }
        public List<LightAttribute> Attributes { get; set; }
        public string AttributesString { get; set; }
        public string QualityLabel { get; set; }
        public int Priority { get; set; }
        public string Action { get; set; }
        public string Scope { get; set; }
    }

    /// <summary>
    /// Provisional solution to map match matcheKeys and SourceKeys with a match rule 
    /// </summary>
    [Serializable]
    public class LightBucketRow
    {
        public LightEntity EntityObject { get; set; }
        public long MatchId { get; set; }
        public long BucketId { get; set; }
        public long AcId { get; set; }
        public long MatchRuleId { get; set; }
    } 


    /// <summary>
    /// ITemplate for match review grid for action button
    /// </summary>
    public class GridCellStaticLinkTemplate : ITemplate
    {
        public string ClientSideClick { get; set; }
        public string StaticTooltip { get; set; }
        public string StaticText { get; set; }





        /// <summary>
        /// Called by the grid for each cell using this template; the container must be a
        /// GridViewDataItemTemplateContainer or the cast throws.
        /// </summary>
        public void InstantiateIn(Control container)
        {
            GridViewDataItemTemplateContainer templateContainer =
                (GridViewDataItemTemplateContainer)container;



            Literal lit = new Literal();


            // The onclick calls ClientSideClick with the row key and returns false so the link
            // does not navigate; e.g. "openAction" and key 42 give onclick='openAction(42);return
            // false;'. The visible text is StaticText followed by "Action".
            lit.Text = "<a href='javascript:;'" +
                                       " onclick='" + ClientSideClick + "("
                                       + templateContainer.KeyValue + ");" +
                                       "return false;'" +
                                       " title='" + StaticTooltip + "'" +
                                       " accesskey=e" +
                                       " >" +
                                       StaticText + "Action</a>";

            // The literal becomes the only content this template adds to the cell.
            container.Controls.Add(lit);
        }
    }
}
