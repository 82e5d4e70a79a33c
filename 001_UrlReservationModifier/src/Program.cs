/*
 * Reserves the HTTP URL prefix for port 3689 on every host name and grants that reservation to all
 * authenticated users.
 */
using System.Security.Principal;
using Austin.HttpApi;

namespace UrlReservationModifier
{
    class Program
    {
        static void Main(string[] args)
        {
            UrlReservation(3689);
        }

        private static void UrlReservation(int port)
        {
            string scheme = "http";
            string urlPrefix = string.Format("{0}://+:{1}/", scheme, port);

            SecurityIdentifier authenticatedUsers =
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

            UrlReservation reserver = new UrlReservation(urlPrefix);

            reserver.AddSecurityIdentifier(authenticatedUsers);
            reserver.Create();
        }
    }
}
