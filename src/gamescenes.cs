/// <summary>
/// Scene numbers by name, and the kinds of statistics the stats screen offers.
/// </summary>
public enum GameScenes
{
    login = 0
}

public enum stattypes
{
    transactions,
    journal,
    allmanager,
    facturation,
    moneyperpm,
    aicachet,
    facturationshowmanagerstandard,
    facturation2,
    staffhours
}
