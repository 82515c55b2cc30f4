/*
 * Reads a serialized LogicRule back as typed values by walking its RulesInSet children in order
 * through one shared enumerator. Each GetNext method advances once and converts the new child's
 * Text, so callers must request values in the same order and types they were written; one mismatch
 * shifts every later read.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    using ContractModel.LogicEngine.DataTypes;
    using System.Collections.Generic;

    public class RuleDeserializingPackage
    {
        #region Class Members

        /// <summary>
        /// Shared cursor that starts before the first child, so the first read must advance it.
        /// </summary>
        IEnumerator<IRuleChild> ChildEnumerator { get; set; }

        #endregion
        #region Constructors

        public RuleDeserializingPackage(LogicRule serializedRule)
        {
            ChildEnumerator = serializedRule.RulesInSet.GetEnumerator();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unlike the GetNext methods, these two let a caller check for the end before reading
        /// Current.
        /// </summary>
        public bool MoveNextRuleChild()
        {
            return ChildEnumerator.MoveNext();
        }

        public IRuleChild  GetCurrentRuleChild()
        {
            return ChildEnumerator.Current;
        }
        #endregion

        #region Properties 
        public IRuleChild GetNextChild()
        {
            ChildEnumerator.MoveNext();
            return ChildEnumerator.Current;
        }
        
        public string GetNextChildString()
        {
            
            ChildEnumerator.MoveNext();
            return ChildEnumerator.Current.Text;
        }

        public int GetNextChildInt()
        {
            ChildEnumerator.MoveNext();
            return System.Convert.ToInt32(ChildEnumerator.Current.Text);
        }

        public long GetNextChildLong()
        {
            ChildEnumerator.MoveNext();
            return System.Convert.ToInt64(ChildEnumerator.Current.Text);
        }

        public System.DateTime GetNextChildDateTime()
        {
            ChildEnumerator.MoveNext();
            // Text holds a tick count; for example "0" gives DateTime.MinValue.
            return new System.DateTime(System.Convert.ToInt64(ChildEnumerator.Current.Text));
        }

        public bool GetNextChildBool()
        {
            ChildEnumerator.MoveNext();
            return StringIntToBool(ChildEnumerator.Current.Text);
        }

        /// <summary>
        /// Expects a count child followed by that many long children; a count of 0 or less yields
        /// an empty list and consumes only the count.
        /// </summary>
        public List<long> GetNextListOfLongs()
        { 
            List<long> list = new List<long>();
            int count = GetNextChildInt();
            for (int i = 0; i < count ;i++ )
            {
                list.Add(GetNextChildLong());
            }
            return list;
        }

        #endregion

        private int BoolToInt(bool b)
        {
            if (b) return 1;
            return 0;
        }
        private bool StringIntToBool(string i)
        {
            // Only "1" after trimming is true; "0", "true" or "2" all read as false.
            return i.Trim() == "1";
        }
    }
}
