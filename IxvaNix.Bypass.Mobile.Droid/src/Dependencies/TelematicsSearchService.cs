/*
 * Tells shared code, through the Xamarin.Forms dependency service, whether an Android package with
 * a given name is installed on the device.
 */
using Android.Content;
using Android.Content.PM;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(IxvaNix.Bypass.Mobile.Droid.Dependencies.TelematicsSearchService))]
namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    public class TelematicsSearchService:ITelematicsSearchService
    {
        /// <summary>
        /// The lookup result is not used. Only whether GetPackageInfo throws NameNotFoundException
        /// decides the answer.
        /// </summary>
        public Task<bool> IsApplicationInstalled(string packageName)
        {
            // The method is not async, so any exception other than NameNotFoundException is thrown
            // straight to the caller instead of being stored in the returned task.
            try
            {
                var info = Android.App.Application.Context.PackageManager?.GetPackageInfo(packageName, 0);
                return Task.FromResult(true);
            }
            catch (PackageManager.NameNotFoundException)
            {
                return Task.FromResult(false);
            }
        }
    }
}
