/*
 * Contract for per-type checks of integrity, publish readiness and receive readiness.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public interface ITypedIntegrityCheck<T>
    {
        bool IsValid(T element);
        
        bool CanPublish(T element);

        bool CanReceive(T element);
    }
}
