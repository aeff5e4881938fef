// Sign-in stand-in for the Azure AD (MSAL) login of the Android head: no dialog, no Azure AD; the
// user named by the setting PELTANIX_USER_OID is signed in with an (unsigned) id token carrying
// that object id, which the backend replacement in stubs/Server accepts.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace peltanix.SignIn
{
    public class SignInAuthenticator : IAuthenticator
    {
        public Task<AuthenticationResult> Authenticate(IPublicClientApplication app, bool forceLogin)
        {
            var oid = Environment.GetEnvironmentVariable("PELTANIX_USER_OID");
            if (string.IsNullOrEmpty(oid))
                throw new MsalClientException("authentication_canceled", "No user is set in PELTANIX_USER_OID.");

            var tenant = "00000000-0000-0000-0000-000000000000";
            var expires = DateTimeOffset.UtcNow.AddHours(1);
            var idToken = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "."
                + Base64Url("{\"oid\":\"" + oid + "\",\"tid\":\"" + tenant + "\",\"exp\":" + expires.ToUnixTimeSeconds() + "}") + ".";
            var account = new Account(new AccountId(oid + "." + tenant, oid, tenant));
            return Task.FromResult(new AuthenticationResult(idToken, false, oid, expires, expires, tenant, account, idToken,
                new List<string> { "openid" }, Guid.NewGuid()));
        }

        private static string Base64Url(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private class Account : IAccount
        {
            public Account(AccountId id)
            {
                HomeAccountId = id;
            }

            public string Username => HomeAccountId.ObjectId;
            public string Environment => "login.microsoftonline.com";
            public AccountId HomeAccountId { get; }
        }
    }
}
