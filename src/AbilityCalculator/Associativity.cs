/*
 * Names the two directions, Left and Right, in which an operator can associate.
 */
using System.Security.Cryptography;

namespace AbilityCalculator
{
    internal enum Associativity
    {
        Left,
        Right
    }
}
