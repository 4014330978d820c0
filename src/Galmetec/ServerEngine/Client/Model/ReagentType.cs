/*
 * Reagent kinds with None at 0 and six named reagents as 1 to 6.
 */
namespace Galmetec.ServerEngine.Client.Model
{
    public enum ReagentType
    {
        None, Aether, Vermilion, Quebrith, Hydragenum, Rebis, Vitriol
    }
}
