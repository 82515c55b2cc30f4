namespace TALLENEX.GalveVo.Framework.WorkflowEngine
{
    /// <summary>
    /// One named value of a worker's metadata group; WorkerMetadataAdmin stores the value as XML
    /// together with its type name.
    /// </summary>
    public class WorkerAttribute
    {
        public WorkerAttribute(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}
