/*
 * Mutagen slot exposing a read-only Locked flag, an Id and a Mutagen.
 */
using Assets._Mutagens.New;

public interface IMutagenSlot<T>
{
    bool Locked { get; }
    int Id { get; }
    Mutagen Mutagen { get; }
}
