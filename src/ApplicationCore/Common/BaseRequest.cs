namespace ApplicationCore.Common
{
    /// <summary>
    /// Every request carries the caller's identity, filled on the server from the token, never
    /// from the client's JSON.
    /// </summary>
    public class BaseRequest
    {
        [Newtonsoft.Json.JsonIgnore]
        public AuthData Auth { get; set; }
    }

    /// <summary>
    /// The claims of a signed-in back-office or app user, as carried in the JWT.
    /// </summary>
    public class AuthData
    {
        public long Id { get; set; }
        public string UserType { get; set; }
        public string Email { get; set; }
        public string Branch { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string Role { get; set; }
        public List<string> Permissions { get; set; }

        public bool IsSuperAdmin() => Permissions != null && Permissions.Contains("super-permission");
    }
}
