// Stand-in for types of the Google Play Games plug-in that its files in src/GooglePlayGames/ name in
// their signatures (saved-state listener, multiplayer invitation and turn-based match).
namespace GooglePlayGames.BasicApi
{
    public interface OnStateLoadedListener
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }

    public class TurnBasedMatch
    {
    }
}
