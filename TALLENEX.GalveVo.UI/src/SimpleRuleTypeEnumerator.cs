namespace TALLENEX.GalveVo.UI
{
    /// <summary>
    /// The "subruletype" values the simple rule popups send back (popSimpleRuleSelector, popRuleSelection).
    /// </summary>
    public static class SimpleRuleTypeEnumerator
    {
        public const string Attribute = "Attribute";
        public const string AttributeLabel = "AttributeName";
        public const string List = "List";
        public const string Fixed = "Static";
    }
}
