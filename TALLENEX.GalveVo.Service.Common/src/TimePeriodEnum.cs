/*
 * Time units numbered 1 through 10 in order of increasing length.
 */
namespace TALLENEX.GalveVo.Service.Common
{
	public enum TimePeriodEnum
	{
		Millisecond = 1,
		Second = 2,
		Minute = 3,
		Hour = 4,
		Day = 5,
		Week = 6,
		Month = 7,
		Quarter = 8,
		Semester = 9,
		Year = 10
	}
}
