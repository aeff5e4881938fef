using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace peltanix
{
    /// <summary>
    /// Signs the user in with Azure AD, from the platform (DependencyService).
    /// </summary>
    public interface IAuthenticator
    {
        Task<AuthenticationResult> Authenticate(IPublicClientApplication app, bool forceLogin);
    }
}
