/*
 * Contract for a pluggable module that is initialized with the application and a name/value
 * collection of parameters.
 */
using System.Collections.Specialized;

namespace Pismire.Components
{
    public interface IPismireModule
    {
        void Init(PismireApplication app, NameValueCollection parameters);
    }
}
