/*
 * Holds one login token together with its user id, expiry time and granted permissions, and
 * rejects missing values in the constructor. It can turn itself into a flat JSON object of strings
 * keyed by the names LoginResult defines. A static property holds the token currently in use.
 */
namespace Facebook.Unity
{
    using Facebook.MiniJSON;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            if (string.IsNullOrEmpty(tokenString))
            {
                throw new ArgumentNullException("tokenString");
            }
            if (string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("userId");
            }
            // DateTime.MinValue is the value an unset DateTime holds, so it is treated as no
            // expiry given.
            if (expirationTime == DateTime.MinValue)
            {
                throw new ArgumentException("Expiration time is unassigned");
            }
            if (permissions == null)
            {
                throw new ArgumentNullException("permissions");
            }
            this.TokenString = tokenString;
            this.ExpirationTime = expirationTime;
            this.Permissions = permissions;
            this.UserId = userId;
        }

        internal string ToJson()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Permissions become one comma-joined string; for example, email and public_profile
            // give "email,public_profile".
            dictionary[LoginResult.PermissionsKey] = string.Join(",", this.Permissions.ToArray());
            // Expiry is stored as the seconds count from Utilities.TotalSeconds, written as text.
            dictionary[LoginResult.ExpirationTimestampKey] = Utilities.TotalSeconds(this.ExpirationTime).ToString();
            dictionary[LoginResult.AccessTokenKey] = this.TokenString;
            dictionary[LoginResult.UserIdKey] = this.UserId;
            return Json.Serialize(dictionary);
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public DateTime ExpirationTime { get; internal set; }

        public IEnumerable<string> Permissions { get; internal set; }

        public string TokenString { get; internal set; }

        public string UserId { get; internal set; }
    }
}
