/*
 * Looks up a Player model by integer player id through one method.
 */
using Dalvodor.Siege.SharedDataDefinitions;


namespace Dalvodor.Siege.Game
{
    public interface IPlayerModelProvider
    {
        Player GetPlayerModel(int playerId);
    }
}
