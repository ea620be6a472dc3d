/*
 * Creates shares of the whole desktop or of a single window and tears them down. Each share is
 * tied to a started WindowImageSnapper and published or withdrawn through AppState.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;

using System.Security.Permissions;

using BradeRix;
using BradeRix.P2P;
using BradeRix.Discovery;

using Welmetia.Win32;


namespace SolneLio.DesktopSharing
{
    public class DesktopShareManager
    {
        private DesktopShareManager()
        {}

        //
        // Share Desktop
        //
        public static RemoteDesktopShare ShareDesktop(string sessionName, string password)
        {
            // Passing the desktop window handle makes the whole screen the captured window.
            return ShareWindow(USER32.GetDesktopWindow(), sessionName, password);
        }


        //
        // Share a specific window
        //
        public static RemoteDesktopShare ShareWindow(IntPtr hWnd, string sessionName, string password)
        {
            RemoteDesktopShare desktopShare = new RemoteDesktopShare(sessionName, password);

            WindowImageSnapper snapper = new WindowImageSnapper(hWnd, "Main", "0");
            // Snapping starts before the share is published, so captures are already running when
            // its endpoint becomes visible.
            snapper.StartSnapping();

            RemoteDesktopShare.LocalAddWindowImageSnapper(desktopShare, snapper);

            AppState.ShareDesktopShare(desktopShare);

            return desktopShare;
        }

        public static void StopSharing(RemoteDesktopShare desktopShare)
        {
            // Removal from the endpoint list and from the share registry comes before the remoting
            // disconnect, and the snappers are stopped last.
            AppState.UnshareDesktopShare(desktopShare);
            RemoteDesktopShare.LocalRemoveShare(desktopShare);
            
            // We have to let go of the server side before we do anything else.
            RemotingServices.Disconnect(desktopShare);

            // Stop all snappers that this share owns
            RemoteDesktopShare.LocalStopAllSnappers(desktopShare);                     
        }
    }
}
