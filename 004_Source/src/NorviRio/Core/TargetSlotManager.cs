/*
 * Keeps two counters, one for Team1 and one for every other team value, raised by Add, lowered by
 * Remove and zeroed by Clear.
 */
namespace NorviRio.Core
{
public class TargetSlotManager
{
    private int _totalTargetingAlpha;
    private int _totalTargetingBravo;
    
    public TargetSlotManager()
    {
        
    }

    public void Clear()
    {
        _totalTargetingAlpha = 0;
        _totalTargetingBravo = 0;
    }

    public void Add(GameTeam team)
    {
        if (team == GameTeam.Team1)    
            _totalTargetingAlpha += 1;
        else
            _totalTargetingBravo += 1;
    }

    /// <summary>
    /// There is no lower bound here, so the counts hold only when each Remove matches an earlier
    /// Add for the same team.
    /// </summary>
    public void Remove(GameTeam team)
    {
        if (team == GameTeam.Team1)
            _totalTargetingAlpha -= 1;
        else
            _totalTargetingBravo -= 1;
    }

    public int GetTotalTargetting(GameTeam team)
    {
        if (team == GameTeam.Team1)
            return _totalTargetingAlpha;
        return _totalTargetingBravo;
    }
}
}
