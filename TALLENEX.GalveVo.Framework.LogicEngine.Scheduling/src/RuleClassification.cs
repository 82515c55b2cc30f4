/*
 * Names rule classifications; the only constant is "Scheduling".
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    public static class RuleClassification
    {
        public const string Scheduling = "Scheduling";
    }
}
