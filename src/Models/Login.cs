/*
 * A plain email and password pair with settable properties and no validation.
 */
namespace AccountableAPI.Models
{
    public class Login
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
