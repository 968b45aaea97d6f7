/*
 * Wraps the UXCam session-recording SDK. StartCamService opts the user in, turns off UXCam's own
 * crash handling, then starts a session. StopCamService either opts the user out entirely or ends
 * the session and uploads its data. SetUserInfo tags the session with the user and tsp
 * identifiers.
 */
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Services.UxCamService))]
namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class UxCamService : IUxCamService
    {
        public Task StartCamService()
        {
            Com.UXCam.UXCam.OptInOverall();
            Com.UXCam.UXCam.DisableCrashHandling(true);
            Com.UXCam.UXCam.StartWithKey("YOUR_UXCAM_APP_KEY");
            return Task.CompletedTask;
        }

        public void StopCamService(bool optOut = false)
        {
            if (optOut)
            {
                Com.UXCam.UXCam.OptOutOverall();
            }
            else
            {
                Com.UXCam.UXCam.StopSessionAndUploadData();
            }
        }

        public void SetUserInfo(string userId, string tspId)
        {
            // Null values are sent as "unknown" and "none" rather than omitted.
            Com.UXCam.UXCam.SetUserIdentity(userId ?? "unknown");
            Com.UXCam.UXCam.SetUserProperty("tsp", tspId ?? "none");
        }
    }
}
