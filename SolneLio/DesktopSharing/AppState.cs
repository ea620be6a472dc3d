/*
 * Keeps one process-wide RemotingPlatformBase and publishes or withdraws desktop shares by adding
 * or removing their NetworkInfo in its local endpoint list. Initialize must run before any other
 * member, since s_platform stays null until then.
 */
using BradeRix.P2P;

namespace SolneLio.DesktopSharing
{
	public class AppState
	{
		private AppState() { }

        public static void Initialize()
		{
			s_platform = new RemotingPlatformBase();
            HttpListener.InitializeThis();
        }        

        public static RemotingPlatformBase Platform
        {
            get
            {
                return s_platform;
            }
        }

		public static void ShareDesktopShare(RemoteDesktopShare desktopShare)
		{
			s_platform.LocalEndPoints.Add(desktopShare.NetworkInfo);
		}

		public static void UnshareDesktopShare(RemoteDesktopShare desktopShare)
		{
			s_platform.LocalEndPoints.Remove(desktopShare.NetworkInfo);
		}

	
		static RemotingPlatformBase s_platform;
	}
}
