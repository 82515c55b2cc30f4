using System;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// A named processing task row of dbo.cfg_processing_tasks; TaskName says what the task does.
    /// </summary>
    [Serializable]
    public class ProcessingTask
    {
        public ProcessingTask(int id, string name, string taskName)
        {
            this.Id = id;
            this.Name = name;
            this.TaskName = taskName;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string TaskName { get; set; }
    }


    /// <summary>
    /// The "Decrypt" task with its decryption key; ProcessingTaskAdmin treats any row with that
    /// task name as this type.
    /// </summary>
    [Serializable]
    public class DecryptionProcessingTask : ProcessingTask
    {
        public DecryptionProcessingTask(int id, string name, string key) :
            base(id, name, "Decrypt")
        {
            this.Key = key;
        }

        public string Key { get; set; }
    }
}
