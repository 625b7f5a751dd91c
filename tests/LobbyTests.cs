using GooglePlayGames;
using UnityEngine;
using Xunit;

public class LobbyTests : GameTest
{
    [Fact]
    public void StartLoadsDataSignsInAndFadesInTheLobby()
    {
        Run("wait 1");
        Assert.Equal(300, Global.desc.get(300).id);
        Assert.Equal(2, Global.desc.item.Length);
        Assert.Contains("\"lastUnitId\"", PlayerPrefs.GetString("data"));
        Assert.True(Social.localUser.authenticated);
        Assert.Equal(2, PlayGamesPlatform.Instance.achievements.Count);
        Assert.Null(GameObject.Find("UI/Fader"));
    }
}
