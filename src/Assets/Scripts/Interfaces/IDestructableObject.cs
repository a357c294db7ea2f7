/*
 * Something that takes damage when hit, by the amount passed to OnHit.
 */
namespace Assets.Scripts.Interfaces
{
    public interface IDestructableObject
    {
        void OnHit(float damage);
    }
}
