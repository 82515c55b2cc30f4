/*
 * Four tag-related kinds; None, listed first, is the default value 0.
 */
namespace TALLENEX.GalveVo.Service.Tagging
{
    public enum TaggingHistoryType
    {
        None,
        TagRule,
        TagType,
        TagValue
    }
}
