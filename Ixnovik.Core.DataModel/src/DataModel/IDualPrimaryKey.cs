/*
 * Gives an entity two integer identities, a local id and a global id.
 */
namespace Ixnovik.Core.DataModel
{
    public interface IDualPrimaryKey
    {
        int LocalId { get; set; }

        int GlobalId { get; set; }
    }
}
