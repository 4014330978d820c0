/*
 * Marks whether something belongs to the local side or the network side.
 */
namespace Assets._Manager
{
    enum NetSide
    {
        Local,
        Network
    }
}
