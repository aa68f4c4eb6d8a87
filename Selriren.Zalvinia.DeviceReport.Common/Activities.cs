/*
 * Rest through Driving take values 0 to 3 in declaration order, which integer casts rely on.
 */
namespace Selriren.Zalvinia.DeviceReport.Common
{
	public enum Activities {
		Rest,
		Ready,
		Work,
		Driving
	}
}
