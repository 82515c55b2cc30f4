/*
 * Wraps one parameter type row. IsLiteral and IsVariable compare Id with the Literal and Variable
 * fixed ids, so objects from different reads still match. Each read of a static property queries
 * the lookup table by fixed id and returns a new object, or null if that row is absent.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class ParameterType : LookupBase
    {
        public int ParameterTypeId { get { return (int)Id; } }
        public string ParameterTypeName { get { return Name; } }

        internal ParameterType(int parameterTypeId, string parameterTypeName)
        {
            Id = parameterTypeId;
            Name = parameterTypeName;
        }

        public bool IsLiteral()
        {
            return Id == (int)ParameterTypeFixedId.Literal;
        }

        public bool IsVariable()
        {
            return Id == (int)ParameterTypeFixedId.Variable;
        }

        public static ParameterType Literal
        {
            get { return LookupHelper.Instance.GetParameterType((int)ParameterTypeFixedId.Literal); }
        }
        public static ParameterType Variable
        {
            get { return LookupHelper.Instance.GetParameterType((int)ParameterTypeFixedId.Variable); }
        }
    }
}
