/// <summary>
/// Session visibility levels, from offline to public; numNetworkOptions equals 4.
/// </summary>
public enum NetworkVisibility
{
    offline,
    inviteOnly,
    friendsOnly,
    publicGame,

    numNetworkOptions
}
