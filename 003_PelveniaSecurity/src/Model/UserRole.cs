/*
 * Names a role and gives it an optional description.
 */
namespace Pelvenia.Common.Security.Model
{
    public class UserRole
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
