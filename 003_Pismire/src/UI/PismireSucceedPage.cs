using Pismire.Components;

namespace Pismire.UI
{
    public class PismireSucceedPage : PismirePage
    {
    }
}
