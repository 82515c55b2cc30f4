/*
 * Describes one value passed to a task: its name, position, value, parameter type and data type.
 * The five-argument constructor does not set Id or TaskId, so both stay zero until assigned.
 */
namespace TALLENEX.GalveVo.Framework.WorkflowEngine.ActivityEvents
{
    public class TaskParameter
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TaskId { get; set; }
        public int Order { get; set; }
        public object Value { get; set; }
        public ParameterType Type { get; set; }
        public DataType DataType { get; set; }


        public TaskParameter()
        {
        }

        public TaskParameter(string name, int order, object value, ParameterType parameterType, DataType dataType)
        {
            Name = name;
            Order = order;
            Value = value;
            Type = parameterType;
            DataType = dataType;
        }
    }
}
