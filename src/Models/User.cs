/*
 * These credentials are posted by Session.Login and stored as encrypted JSON.
 */
namespace MisKuentas.Models
{
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
