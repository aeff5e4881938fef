// Stand-in for the Xamarin.Essentials package (its netstandard build throws): permission checks
// answer with the status named by the environment variable PELTANIX_PERMISSION (default Granted).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(Status);
        }

        /// <summary>
        /// Unlike Xamarin.Essentials, this shows no prompt and returns the same status as
        /// CheckStatusAsync, whatever the permission type.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(Status);
        }

        static PermissionStatus Status
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("PELTANIX_PERMISSION");
                return string.IsNullOrEmpty(setting) ? PermissionStatus.Granted : (PermissionStatus)Enum.Parse(typeof(PermissionStatus), setting, true);
            }
        }
    }
}
