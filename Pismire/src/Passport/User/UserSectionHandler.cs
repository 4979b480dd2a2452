using Pismire.Passport;
using Pismire.Exceptions;
using Pismire.Helper.Provider;

namespace Pismire.Passport.User
{
    /// <summary>
    /// XML-based configuration section handler for User section. Used to retrieve
    ///    the configuration section object from the cache.
    /// </summary>
    public class UserSectionHandler : ProviderSectionHandler
    {
    }
}
