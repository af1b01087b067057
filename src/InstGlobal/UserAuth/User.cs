/*
 * Mutable credential record holding a login, password, password hash and user id.
 */
namespace InstGlobal.UserAuth
{
    public class User
    {
        public string Login { get; set; }

        public string Password { get; set; }

        public string PasswordHash { get; set; }

        public string UserId { get; set; }
    }
}
