/*
 * Single-method contract: implementers put their recurring update work in Tick.
 */
namespace Zenject
{
    public interface ITickable
    {
        void Tick();
    }
}
