using System.Collections.Generic;

public class IFF
{
    public enum TeamType
    {
        Mercenary,
        Clan,
        InnerSphere,
        Pirate
    }

    public enum Belligerance
    {
        Enemy,
        Allied,
        Neutral
    }

    private static Dictionary<int, IFF> _teams;

    // Keyed by creation index, so team 0 is the first team made.
    public static Dictionary<int, IFF> teams
    {
        get
        {
            if (_teams == null)
            {
                _teams = new Dictionary<int, IFF>();
            }

            return _teams;
        }
    }

    public string title;
    public string demonym;
    public string shortName;
    public string info;
    public TeamType teamType;

    // This team's own record about other teams; the other side keeps its own.
    private Dictionary<IFF, Belligerance> _records;

    private Dictionary<IFF, Belligerance> records
    {
        get
        {
            if (_records == null)
            {
                _records = new Dictionary<IFF, Belligerance>();
            }

            return _records;
        }
    }

    public IFF(string title, string demonym, string shortName, TeamType teamType)
    {
        this.title = title;
        this.demonym = demonym;
        this.shortName = shortName;
        this.teamType = teamType;
        teams.Add(teams.Count, this);
    }

    public static int GetTeam(string shortName)
    {
        foreach (KeyValuePair<int, IFF> pair in teams)
        {
            if (pair.Value.shortName == shortName)
            {
                return pair.Key;
            }
        }

        return -1;
    }

    public void SetBelligerance(IFF other, Belligerance belligerance)
    {
        records[other] = belligerance;
    }

    private bool Records(IFF other, Belligerance belligerance)
    {
        Belligerance b;
        return records.TryGetValue(other, out b) && b == belligerance;
    }

    // An enemy record on either side makes both enemies: the side that keeps it will shoot.
    public bool IsEnemy(IFF other)
    {
        return Records(other, Belligerance.Enemy) || other.Records(this, Belligerance.Enemy);
    }

    // Allied when this team records the other as an ally and neither counts the other an enemy.
    // A team is always allied with itself.
    public bool IsAllied(IFF other)
    {
        return other == this || (Records(other, Belligerance.Allied) && !IsEnemy(other));
    }
}
