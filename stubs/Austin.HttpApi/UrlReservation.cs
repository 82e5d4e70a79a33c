// Stand-in for the Austin.HttpApi library, which reserves URLs through the Windows HTTP Server
// API. Neither is on these machines, so this keeps the reservations in a plain-text store, the
// file urlacl.txt in the working folder: one line per reservation, the URL prefix, a space and its
// SDDL.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Principal;
using System.Text;

namespace Austin.HttpApi
{
    /// <summary>
    /// A URL reservation: a URL prefix and the accounts that may listen on it.
    /// </summary>
    public class UrlReservation
    {
        /// <summary>
        /// The URL reservation store.
        /// </summary>
        private const string StoreFileName = "urlacl.txt";

        /// <summary>
        /// The Win32 error that the HTTP Server API reports for a prefix that is already reserved.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;

        private string urlPrefix;
        private List<SecurityIdentifier> securityIdentifiers = new List<SecurityIdentifier>();

        /// <summary>
        /// Starts a reservation of the given URL prefix, for example "http://+:3689/".
        /// </summary>
        public UrlReservation(string urlPrefix)
        {
            this.urlPrefix = urlPrefix;
        }

        /// <summary>
        /// Lets the given account listen on the URL prefix.
        /// </summary>
        public void AddSecurityIdentifier(SecurityIdentifier securityIdentifier)
        {
            this.securityIdentifiers.Add(securityIdentifier);
        }

        /// <summary>
        /// Records the reservation in the store. A prefix that is already reserved is refused with
        /// a Win32Exception, and the store is left as it was.
        /// </summary>
        public void Create()
        {
            if (File.Exists(StoreFileName))
            {
                foreach (string line in File.ReadAllLines(StoreFileName))
                {
                    if (line.StartsWith(this.urlPrefix + " "))
                    {
                        throw new Win32Exception(ERROR_ALREADY_EXISTS, "The URL is already reserved: " + this.urlPrefix);
                    }
                }
            }

            // Each account gets an allow entry with generic execute rights, as netsh http writes it.
            StringBuilder sddl = new StringBuilder("D:");
            foreach (SecurityIdentifier securityIdentifier in this.securityIdentifiers)
            {
                sddl.Append("(A;;GX;;;").Append(securityIdentifier.Value).Append(")");
            }
            File.AppendAllText(StoreFileName, this.urlPrefix + " " + sddl + "\n");
        }
    }
}
