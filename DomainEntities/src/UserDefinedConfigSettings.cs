/*
 * Declares a settings type that holds no state and adds nothing to its base.
 */
namespace DomainEntities
{
    public class UserDefinedConfigSettings
    {
        public UserDefinedConfigSettings()
            : base()
        {
        }
    }
}
