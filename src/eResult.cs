/// <summary>
/// Outcome of a round or battle. The army reports VictoryPlayer/DefeatPlayer, the readers test
/// Won/Lost: they are the same outcomes.
/// </summary>
public enum eResult
{
	None,
	Won,
	Lost,
	Quit,
	VictoryPlayer = Won,
	DefeatPlayer = Lost,
}
