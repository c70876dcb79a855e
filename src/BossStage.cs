/// <summary>
/// Serializable boss stage holding a display name and an AI profile key.
/// </summary>
[System.Serializable]
public class BossStage
{
    public string name = "stage";
    public string aiProfile = "default";
}
