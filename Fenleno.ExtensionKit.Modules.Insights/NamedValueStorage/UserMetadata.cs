/*
 * Holds the user details stored in a backup's metadata. InsightsHelpers fills them and leaves the
 * text fields empty when the account lookup fails.
 */
namespace Fenleno.ExtensionKit.Modules.Insights.NamedValueStorage
{
    public class UserMetadata
    {
        public string FullName { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public int UserId { get; set; }

        public UserMetadata(string fullname, string username, string email, int userId)
        {
            this.FullName = fullname;
            this.Username = username;
            this.Email = email;
            this.UserId = userId;
        }
    }
}
