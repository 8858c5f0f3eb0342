// Stands in for Plugin.Permissions (+ .Abstractions): a permission starts Denied, as on Android,
// until it is requested; the user then always answers Granted.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Location, Storage }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public sealed class PermissionsImplementation
    {
        private readonly ConcurrentDictionary<Permission, PermissionStatus> answers = new ConcurrentDictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(answers.TryGetValue(permission, out var s) ? s : PermissionStatus.Denied);

        /// <summary>Asks the user for each permission; the answer is Granted and is remembered.</summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var p in permissions) result[p] = answers[p] = PermissionStatus.Granted;
            return Task.FromResult(result);
        }
    }
}
