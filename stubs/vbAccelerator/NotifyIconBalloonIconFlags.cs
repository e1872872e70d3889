// Stand-in for the vbAccelerator SysTray component's balloon icon choice.
namespace vbAccelerator.Components.Shell
{
	public enum NotifyIconBalloonIconFlags
	{
		NIIF_NONE = 0,
		NIIF_INFO = 1,
		NIIF_WARNING = 2,
		NIIF_ERROR = 3
	}
}
