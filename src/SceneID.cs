/// <summary>
/// Two scene identifiers; eNone is 0, so an unset SceneID reads as eNone.
/// </summary>
public enum SceneID
{
	eNone,
	eInGame,
}
