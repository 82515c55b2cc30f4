/*
 * Holds a process and sub-process name pair that is set only through the constructor.
 */
namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class GroupingContext
	{
		public GroupingContext(string process, string subProcess)
		{
			this.Process = process;
			this.SubProcess = subProcess;
		}

		public string Process { get; private set; }
		public string SubProcess { get; private set; }
	}
}
