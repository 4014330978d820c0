/*
 * Marks a kind of IAttackerControllable and declares nothing of its own.
 */
using Assets._Controllable.BasicEntity;

public interface ITowerControllable : IAttackerControllable
{
}
