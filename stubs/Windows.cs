// Stand-in for the Windows host's WindowsIdentity: Mono throws NotImplementedException for the
// real one's User on Unix. Declared in Docker.Cli, it is found before System.Security.Principal's.
namespace Docker.Cli
{
    using System.Security.Principal;

    internal class WindowsIdentity
    {
        /// <summary>
        /// Always the Creator Owner SID, unlike Windows, where User is the current account's SID.
        /// </summary>
        public SecurityIdentifier User { get; } = new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);

        public static WindowsIdentity GetCurrent() => new WindowsIdentity();
    }
}
