// The start: it does the engine's part that no stand-in does, laying the game's scenes as the engine would load
// them, and running the frames.
using System;
using System.Linq;
using Mirror;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // Attached before the first LoadScene, so that Lay builds the lobby on its own load, and
        // every later load, such as the switch to the gameplay scene, goes through Lay too.
        SceneManager.sceneLoaded += Scenes.Lay;
        SceneManager.LoadScene(Scenes.Lobby);
        NetworkRoom room = NetworkRoom.singleton;
        // Starts the server and the local client together; while the active scene is the lobby,
        // the host's connection gets a room player made from roomPlayerPrefab.
        room.StartHost();
        // One frame passes before roomSlots is read, so the spawned room player can run its Start,
        // which is where it adds itself to roomSlots.
        Engine.Frame();
        Print("host started in the lobby");

        ((NetworkRoomPlayerPerso)room.roomSlots[0]).OnClickReady();
        // With minPlayers set to 1 in LayLobby, one ready slot makes the whole room ready. The
        // frames run here let the switch to the gameplay scene happen before the player is looked
        // up.
        Engine.Run(0.5f);
        Print("the host clicked Ready");

        // The host's connection has id 0. Once the gameplay scene is laid, its identity is the
        // game player that replaced the room player.
        GameObject player = NetworkServer.connections[0].identity.gameObject;
        Input.SetAxis("Horizontal", 1);
        Engine.Run(1f);
        // The axis goes back to 0 and one more frame runs, so the printed position is taken after
        // the walk has stopped.
        Input.SetAxis("Horizontal", 0);
        Engine.Frame();
        Console.WriteLine($"==> the player walked right for 1 s: position {player.transform.position}, "
            + $"health {player.GetComponent<HealthSystem1>().healthAmount}, level {player.GetComponent<ExperienceSystem>().currentLevel}");

        // This finds the Gobelin laid by LayGameplay, which starts at x 20.
        MeleeEnemy enemy = UnityEngine.Object.FindObjectOfType<MeleeEnemy>();
        // Mouse0 stays held for the whole chase loop and is released only after it.
        Input.Press(KeyCode.Mouse0);
        // Ends when the enemy is destroyed, which makes Unity's null check true, or after at most
        // 1000 frames.
        for (int frame = 0; enemy != null && frame < 1000; frame++)
        {
            // Walks right only while the enemy is more than 1 unit to the player's right. With the
            // enemy at x 20 and the player at x 3 the difference is 17, so the axis is 1. Within 1
            // unit, or with the enemy on the left, the axis is 0 and the player stands still.
            Input.SetAxis("Horizontal", enemy.transform.position.x - player.transform.position.x > 1 ? 1 : 0);
            Engine.Frame();
        }
        Input.Release(KeyCode.Mouse0);
        Console.WriteLine($"==> the player attacked the enemy: it {(enemy == null ? "died" : "still stands")}, the player has "
            + $"experience {player.GetComponent<ExperienceSystem>().xpAmount}, health {player.GetComponent<HealthSystem1>().healthAmount}");
    }

    static void Print(string what)
    {
        // Prints the active scene, then each room slot with its index and ready flag, then each
        // server connection with the name of its player object.
        Console.WriteLine($"==> {what}: scene {SceneManager.GetActiveScene().name}");
        foreach (NetworkRoomPlayer p in NetworkRoom.singleton.roomSlots)
            Console.WriteLine($"==>   room player {p.index}: {(p.readyToBegin ? "ready" : "not ready")}");
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
            Console.WriteLine($"==>   connection {conn.connectionId}: player {conn.identity?.name}");
    }
}

/// <summary>The scenes, laid as the engine would load them from their files.</summary>
public static class Scenes
{
    /// <summary>
    /// Lay chooses what to build by comparing the loaded scene's name with these three names; a
    /// load under any other name builds nothing.
    /// </summary>
    public const string Lobby = "Scene_multi";
    public const string Gameplay = "Donjon";
    public const string GameOver = "MenuMort";
    /// <summary>
    /// The enemy is put on this layer, and the player's enemyLayers mask is 1 &lt;&lt; 8 = 256. The
    /// two values must change together.
    /// </summary>
    public const int EnemyLayer = 8;

    public static void Lay(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == Lobby) LayLobby();
        else if (scene.name == Gameplay) LayGameplay();
        else if (scene.name == GameOver) new GameObject("Nettoyage").AddComponent<CleanupOnMenuMort>();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static void LayLobby()
    {
        var manager = new GameObject("NetworkRoom");
        // The manager stays inactive while its components are added and wired, so their Awake and
        // OnEnable run only at SetActive(true), when every field is already set.
        manager.SetActive(false);
        GameObject list = Child(manager, "ListJoueur");
        GameObject panel = Child(list, "Panel");
        GameObject entry = Child(list, "Entree");
        entry.AddComponent<Image>();
        Child(entry, "Nom").AddComponent<TextMeshProUGUI>();
        Child(entry, "Statut").AddComponent<Image>();
        ListJoueur listJoueur = list.AddComponent<ListJoueur>().Set("quetePanel", panel).Set("queteEntryPrefab", entry)
            .Set("Ready", new Sprite { name = "Ready" }).Set("NotReady", new Sprite { name = "NotReady" });
        GameObject stop = Child(manager, "StopLeHost");
        stop.SetActive(false);

        NetworkRoom room = manager.AddComponent<NetworkRoom>().Set("listJoueur", listJoueur).Set("StopLeHost", stop);
        room.minPlayers = 1;
        room.RoomScene = Lobby;
        room.GameplayScene = Gameplay;
        room.roomPlayerPrefab = RoomPlayerPrefab();
        room.playerPrefab = PlayerPrefab();
        // Activation is what lets the manager's Awake run, after roomPlayerPrefab, playerPrefab
        // and the scene names are in place.
        manager.SetActive(true);
    }

    /// <summary>A prefab that the server spawns.</summary>
    public static GameObject NetworkPrefab(string name)
    {
        GameObject prefab = Engine.Prefab(name);
        // Without a NetworkIdentity, NetworkServer.Spawn returns without spawning the object.
        prefab.AddComponent<NetworkIdentity>();
        return prefab;
    }

    /// <summary>The main camera, 10 units in front of the scene's plane.</summary>
    public static void MainCamera()
    {
        // The MainCamera tag is what Camera.main looks up.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
    }

    static NetworkRoomPlayerPerso RoomPlayerPrefab()
    {
        GameObject prefab = NetworkPrefab("RoomPlayer");
        GameObject canvas = Child(prefab, "Canvas");
        NetworkRoomPlayerPerso player = prefab.AddComponent<NetworkRoomPlayerPerso>()
            .Set("boutonpret", Child(canvas, "BoutonPret")).Set("boutonpaspret", Child(canvas, "BoutonPasPret"));
        player.canv = canvas.AddComponent<Canvas>();
        return player;
    }

    static GameObject PlayerPrefab()
    {
        GameObject prefab = NetworkPrefab("Player");
        prefab.tag = "Player";
        prefab.AddComponent<CircleCollider2D>();
        GameObject attackPoint = Child(prefab, "AttackPoint");
        // Half a unit to the right of the player's centre, in the player's local space.
        attackPoint.transform.localPosition = new Vector3(0.5f, 0, 0);
        GameObject sprite = Child(prefab, "Sprite");
        sprite.AddComponent<Animator>();
        GameObject canv = Child(prefab, "Canvas");
        canv.SetActive(false);
        GameObject healthParent = Child(canv, "Vie");
        healthParent.SetActive(false);
        GameObject healthBar = Child(healthParent, "BarreDeVie");
        Child(healthBar, "Texte").AddComponent<TextMeshProUGUI>();
        GameObject xpParent = Child(canv, "Experience");
        xpParent.SetActive(false);

        PlayerController controller = prefab.AddComponent<PlayerController>().Set("attackPoint", attackPoint.transform)
            .Set("spriteChild", sprite.transform).Set("canv", canv).Set("enemyLayers", (LayerMask)(1 << EnemyLayer));
        HealthSystem1 health = prefab.AddComponent<HealthSystem1>().Set("playerSprite", sprite.AddComponent<SpriteRenderer>())
            .Set("healthBar", healthBar.AddComponent<Image>());
        prefab.AddComponent<ExperienceSystem>().Set("experienceBar", Child(xpParent, "BarreXp").AddComponent<Image>())
            .Set("niveau", Child(xpParent, "Niveau").AddComponent<TextMeshProUGUI>())
            .Set("progressionxp", Child(xpParent, "Progression").AddComponent<TextMeshProUGUI>())
            .Set("player", controller).Set("health", health);
        prefab.AddComponent<PlayerQuest>();
        prefab.AddComponent<PlayerInventory>();
        prefab.AddComponent<PlayerItemCollector>();
        return prefab;
    }

    static void LayGameplay()
    {
        MainCamera();

        var enemy = new GameObject("Gobelin") { layer = EnemyLayer };
        // The enemy stays inactive until all its components and the health bar's fields are in
        // place, the same way the manager does in LayLobby.
        enemy.SetActive(false);
        enemy.transform.position = new Vector3(20, 0, 0);
        // A NetworkIdentity with netId 0 that is laid in the scene gets spawned by the server
        // through SpawnObjects after the scene load.
        enemy.AddComponent<NetworkIdentity>();
        enemy.AddComponent<CircleCollider2D>();
        enemy.AddComponent<AIDestinationSetter>();
        enemy.AddComponent<EnemyAnimatorController>();
        MeleeEnemy melee = enemy.AddComponent<MeleeEnemy>();
        GameObject bar = Child(enemy, "HealthBar");
        bar.AddComponent<HealthBar>().Set("health", Child(bar, "Remplissage").AddComponent<Image>()).Set("meleeEnemy", melee);
        enemy.SetActive(true);
    }
}
