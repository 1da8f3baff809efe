/*
 * JSON request bodies whose attributes set the wire keys. For example, LoginRequest serializes as
 * {"username":…,"password":…} and RefreshTokenRequest uses "refresh_token". A default struct
 * leaves each string null.
 */
using System.Text.Json.Serialization;

namespace QEACCOUNT
{
    public struct UsernameRequest
    {
        public UsernameRequest(string username)
        {
            Username = username;
        }

        [JsonPropertyName("username")]
        public string Username { get; set; }
    }

    public struct LoginRequest
    {
        public LoginRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }
    }

    public struct RefreshTokenRequest
    {
        public RefreshTokenRequest(string refreshToken)
        {
            RefreshToken = refreshToken;
        }

        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
