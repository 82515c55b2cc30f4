/*
 * Pairs a name with an integer value, set by constructor or properties.
 */
namespace TALLENEX.GalveVo.Presentation.Helpers
{
    public class FileSubType
    {
        public string Name { get; set; }
        public int Value { get; set; }
        /// <summary>
        /// Name stays null and Value zero until assigned.
        /// </summary>
        public FileSubType() { 
        }
        public FileSubType(string name, int value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
