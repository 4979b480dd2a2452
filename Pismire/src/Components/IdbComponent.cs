/*
 * Contract for a component that exposes a read-only integer ID.
 */
namespace Pismire.Components
{
    public interface IdbComponent
    {
        int ID { get; }
    }
}
