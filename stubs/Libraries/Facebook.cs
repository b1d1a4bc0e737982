// Stand-in for the Facebook SDK for Unity parts AccessToken.cs needs: JSON writing, login result keys, a time helper.
using System;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static string Serialize(object obj)
		{
			return LitJson.JsonMapper.ToJson(obj);
		}
	}
}

namespace Facebook.Unity
{
	public class LoginResult
	{
		public static readonly string PermissionsKey = "permissions";
		public static readonly string ExpirationTimestampKey = "expiration_timestamp";
		public static readonly string AccessTokenKey = "access_token";
		public static readonly string UserIdKey = "user_id";
	}

	public static class Utilities
	{
		// Whole seconds since 1970-01-01 UTC (a Local time is converted to UTC first).
		public static long TotalSeconds(this DateTime dateTime)
		{
			DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
			return (long)(utc - new DateTime(1970, 1, 1)).TotalSeconds;
		}
	}
}
