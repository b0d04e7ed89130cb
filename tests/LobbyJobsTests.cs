/*
 * Runs the lobby and the move into the game through NetworkRoom and its room players, and holds
 * Play, the shared set-up that the other test files call. Play.Lobby resets the engine, hooks
 * Scenes.Lay onto scene loads and loads the lobby; Host and Start build on it, and Field reads a
 * field of any visibility by name. The tests click ready buttons, read the listing rows under the
 * quest panel, and check scenes, buttons and server state after engine frames.
 */
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The game as the example lays it.</summary>
static class Play
{
    public static NetworkRoom Lobby()
    {
        Engine.Reset();
        // Every scene loaded from here on passes through Scenes.Lay, including the lobby loaded
        // next.
        SceneManager.sceneLoaded += Scenes.Lay;
        SceneManager.LoadScene(Scenes.Lobby);
        return NetworkRoom.singleton;
    }

    /// <summary>The host, and another player when remote, ready in the gameplay scene: the host's player.</summary>
    public static GameObject Start(bool remote = false)
    {
        NetworkRoom room = Lobby();
        Host(room, remote);
        // Every room player is readied, so the frame below moves the game into its gameplay scene.
        room.roomSlots.ForEach(p => p.CmdChangeReadyState(true));
        Engine.Frame();
        // Connection 0 is the host's, and its identity is the player object.
        return NetworkServer.connections[0].identity.gameObject;
    }

    /// <summary>The host started in the lobby, with another player when remote, their room players in the slots.</summary>
    public static void Host(NetworkRoom room, bool remote)
    {
        room.StartHost();
        if (remote) NetworkServer.ConnectRemote();
        // A frame so the room players exist in the slots before the caller reads them.
        Engine.Frame();
    }

    public static T Field<T>(object owner, string name)
    {
        // Walks from the runtime type up through its base types, because DeclaredOnly with
        // NonPublic is needed to reach a base class's private fields; a name that no class
        // declares ends with t null and a NullReferenceException.
        for (System.Type t = owner.GetType(); ; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo f)
                return (T)f.GetValue(owner);
    }
}

public class LobbyJobsTests
{
    /// <summary>
    /// Built anew for each test, as xUnit makes one instance per test, so every test starts from
    /// its own loaded lobby.
    /// </summary>
    readonly NetworkRoom room = Play.Lobby();

    static T Field<T>(object owner, string name) => Play.Field<T>(owner, name);

    NetworkRoomPlayerPerso Slot(int i) => (NetworkRoomPlayerPerso)room.roomSlots[i];
    GameObject Panel => Object.FindObjectOfType<ListJoueur>().quetePanel;
    GameObject[] Rows => Panel.transform.Cast<Transform>().Select(t => t.gameObject).ToArray();

    void StartWithTwoPlayers() => Play.Host(room, remote: true);

    [Fact]
    public void LobbyListShowsEachPlayerAndOnlyTheLocalButtons()
    {
        Play.Host(room, remote: false);

        NetworkRoomPlayerPerso host = Slot(0);
        Assert.Equal(0, host.index);
        Assert.True(host.isLocalPlayer);
        Assert.True(Field<GameObject>(host, "boutonpret").activeSelf);
        Assert.False(Field<GameObject>(host, "boutonpaspret").activeSelf);
        Assert.Equal(20000, host.canv.sortingOrder);
        Assert.True(Panel.activeSelf);
        TextMeshProUGUI name = Assert.Single(Rows).GetComponentInChildren<TextMeshProUGUI>();
        Assert.Equal("Jökrit", name.text);
        Assert.Equal(Color.black, name.color);
        Assert.Equal(56, name.fontSize);
        Assert.Equal(850, name.GetComponent<RectTransform>().sizeDelta.x);
        // The second Image in the row shows the ready state through its sprite name.
        Assert.Equal("NotReady", Rows[0].GetComponentsInChildren<Image>()[1].sprite.name);

        NetworkServer.ConnectRemote();
        Engine.Frame();
        Assert.Equal(new[] { "Jökrit", "Fulibul" }, Rows.Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
        // The remote player's slot shows neither button on this side, since it is not local.
        Assert.False(Field<GameObject>(Slot(1), "boutonpret").activeSelf);
        Assert.False(Field<GameObject>(Slot(1), "boutonpaspret").activeSelf);
    }

    [Fact]
    public void ReadyAndNotReadyFollowTheLocalPlayersClicks()
    {
        StartWithTwoPlayers();
        NetworkRoomPlayerPerso host = Slot(0);

        host.OnClickReady();
        Engine.Frame();
        Assert.True(host.readyToBegin);
        Assert.False(Field<GameObject>(host, "boutonpret").activeSelf);
        Assert.True(Field<GameObject>(host, "boutonpaspret").activeSelf);
        Assert.Equal("Ready", Rows[0].GetComponentsInChildren<Image>()[1].sprite.name);
        // Not all players are ready while the remote player still isn't.
        Assert.False(room.allPlayersReady);

        host.OnClickNotReady();
        Engine.Frame();
        Assert.False(host.readyToBegin);
        Assert.True(Field<GameObject>(host, "boutonpret").activeSelf);
        Assert.False(Field<GameObject>(host, "boutonpaspret").activeSelf);
        Assert.Equal("NotReady", Rows[0].GetComponentsInChildren<Image>()[1].sprite.name);

        Slot(1).OnClickReady();
        Engine.Frame();
        // A click on a slot that is not local changes nothing.
        Assert.False(Slot(1).readyToBegin);
    }

    [Fact]
    public void GameStartsWhenEveryPlayerIsReady()
    {
        StartWithTwoPlayers();
        Slot(0).OnClickReady();
        // With only the host ready, starting keeps the game in the lobby.
        room.StartPerso();
        Assert.Equal(Scenes.Lobby, SceneManager.GetActiveScene().name);

        Slot(1).CmdChangeReadyState(true);
        Engine.Frame();
        Assert.True(room.allPlayersReady);
        Assert.False(Panel.activeSelf);
        Assert.Equal(Scenes.Gameplay, SceneManager.GetActiveScene().name);
        // Each connection now owns a copy of the Player prefab, and only the host's copy is local.
        Assert.All(NetworkServer.connections.Values, c => Assert.Equal("Player(Clone)", c.identity.name));
        Assert.True(NetworkServer.connections[0].identity.isLocalPlayer);
        Assert.False(NetworkServer.connections[1].identity.isLocalPlayer);
        Assert.True(Field<GameObject>(room, "StopLeHost").activeSelf);
    }

    [Fact]
    public void StoppingTheHostSendsEveryoneBackToTheLobby()
    {
        StartWithTwoPlayers();
        Slot(0).OnClickReady();
        Slot(1).CmdChangeReadyState(true);
        Engine.Frame();

        room.OnClickStopHost();
        Engine.Frame();
        Assert.Equal(Scenes.Lobby, SceneManager.GetActiveScene().name);
        Assert.DoesNotContain(Object.FindObjectsOfType<NetworkIdentity>(), i => i.name.Contains("(Clone)"));
        // The server outlives the scene change and stops within the following second.
        Assert.True(NetworkServer.active);
        Engine.Run(1f);
        Assert.False(room.isNetworkActive);
        Assert.False(NetworkServer.active);
        Assert.Empty(NetworkServer.spawned);
        Assert.Empty(Rows);
        // Starting afterwards does not bring the server back.
        room.StartPerso();
        Assert.False(NetworkServer.active);
    }

    [Fact]
    public void StopHostWithNoServerOnlyLoadsTheLobby()
    {
        SceneManager.LoadScene(Scenes.Gameplay);
        room.OnClickStopHost();
        Assert.Equal(Scenes.Lobby, SceneManager.GetActiveScene().name);
        Assert.False(NetworkServer.active);
    }

    [Theory]
    [InlineData(typeof(LobbyCleaner), "Nettoyage")]
    [InlineData(typeof(CleanupOnMenuMort), Scenes.GameOver)]
    public void CleanersDestroyTheNetworkObjectsAndTheManager(System.Type cleaner, string where)
    {
        StartWithTwoPlayers();
        NetworkRoomPlayer host = Slot(0);
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            // The cleaner under test is added only when a scene named Nettoyage loads.
            if (scene.name == "Nettoyage") new GameObject("Cleaner").AddComponent(cleaner);
        };
        SceneManager.LoadScene(where);
        Engine.Frame();

        Assert.True(room == null);
        Assert.True(host == null);
        Assert.Empty(Object.FindObjectsOfType<NetworkIdentity>());
        // Only the lobby cleaner is also expected to stop the server and empty the
        // DontDestroyOnLoad scene.
        if (cleaner == typeof(LobbyCleaner))
        {
            Assert.False(NetworkServer.active);
            Assert.Empty(SceneManager.GetSceneByName("DontDestroyOnLoad").GetRootGameObjects());
        }
    }
}
