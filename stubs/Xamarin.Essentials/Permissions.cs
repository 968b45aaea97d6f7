// Stands in for Xamarin.Essentials Permissions. A platform permission is granted when each
// Android permission it needs is granted on the phone (Android.Host.Phone.GrantedPermissions);
// else it is denied. A request shows no dialog: it answers with that status.
//
// Host API: Permissions.SetStatus("android.permission.CAMERA", PermissionStatus.Denied) - grants
//           (Granted) or withdraws (any other status) it in Phone.GrantedPermissions.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Host;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static void SetStatus(string androidPermission, PermissionStatus status)
        {
            lock (Phone.GrantedPermissions)
            {
                if (status == PermissionStatus.Granted)
                    Phone.GrantedPermissions.Add(androidPermission);
                else
                    Phone.GrantedPermissions.Remove(androidPermission);
            }
        }

        static PermissionStatus GetStatus(string androidPermission)
        {
            lock (Phone.GrantedPermissions)
                return Phone.GrantedPermissions.Contains(androidPermission) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();

            public abstract void EnsureDeclared();

            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions { get; } = Array.Empty<(string, bool)>();

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                foreach (var (androidPermission, _) in RequiredPermissions)
                {
                    var status = GetStatus(androidPermission);
                    if (status != PermissionStatus.Granted)
                        return Task.FromResult(status);
                }
                return Task.FromResult(PermissionStatus.Granted);
            }

            public override async Task<PermissionStatus> RequestAsync()
            {
                var status = await CheckStatusAsync();
                Console.WriteLine($"[permission] request {string.Join(", ", RequiredPermissions.Select(p => p.androidPermission))}: {status}");
                return status;
            }

            /// <summary>
            /// Empty here; Xamarin.Essentials throws a PermissionException when a needed permission
            /// is not declared in the manifest.
            /// </summary>
            public override void EnsureDeclared()
            {
            }

            /// <summary>
            /// Always false here; on Android, Xamarin.Essentials asks the activity whether a
            /// rationale should be shown.
            /// </summary>
            public override bool ShouldShowRationale() => false;
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true)
            };
        }

        public class LocationAlways : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
                ("android.permission.ACCESS_BACKGROUND_LOCATION", true)
            };
        }

        public class Camera : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.CAMERA", true)
            };
        }

        public class StorageRead : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.READ_EXTERNAL_STORAGE", true)
            };
        }

        public class StorageWrite : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.WRITE_EXTERNAL_STORAGE", true)
            };
        }
    }
}
