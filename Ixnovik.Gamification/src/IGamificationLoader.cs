/*
 * Exposes Load and Unload as the public contract for gamification loading.
 */
namespace Ixnovik.Gamification
{
    public interface IGamificationLoader
    {
        void Load();
        void Unload();
    }
}
