// Stand-in for the Azure Mobile Apps client, written for this app: the signed-in user and the login provider.
namespace Microsoft.WindowsAzure.MobileServices
{
    public enum MobileServiceAuthenticationProvider
    {
        WindowsAzureActiveDirectory
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }
        public string MobileServiceAuthenticationToken { get; set; }
    }
}
