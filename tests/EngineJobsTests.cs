/*
 * Checks small engine-level components, each on a freshly reset engine. Parallel test runs are
 * switched off for the whole assembly, because engine and physics state is static and one test
 * would otherwise disturb another.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineJobsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts from a reset engine.
    /// </summary>
    public EngineJobsTests() => Engine.Reset();

    [Fact]
    public void AutoDestroyRemovesItsObjectAfterItsLifetime()
    {
        var go = new GameObject("Effect");
        go.AddComponent<AutoDestroy>();

        // The lifetime must fall between 0.9 s and 1.1 s.
        Engine.Run(0.9f);
        Assert.True(go != null);
        Engine.Run(0.2f);
        Assert.True(go == null);
    }

    [Fact]
    public void CoinControllerLocksTheCoinAtItsSpawnPosition()
    {
        var coin = new GameObject("Coin");
        coin.transform.position = new Vector3(2, 3, 0);
        Rigidbody2D body = coin.AddComponent<Rigidbody2D>();
        coin.AddComponent<CoinController>();

        Assert.True(body.isKinematic);
        Assert.False(body.simulated);
        // Moved by hand; one frame puts it back at its spawn point.
        coin.transform.position = new Vector3(5, 5, 0);
        Engine.Frame();
        Assert.Equal(new Vector3(2, 3, 0), coin.transform.position);
    }

    [Fact]
    public void ItemDictionaryNumbersItsPrefabsFromOne()
    {
        Item sword = Engine.Prefab("Sword").AddComponent<Item>();
        Item potion = Engine.Prefab("Potion").AddComponent<Item>();
        var dictionary = new GameObject("Items");
        // Kept inactive while itemPrefabs is set, so the numbering on wake sees both prefabs: IDs
        // start at 1, and 0 finds nothing.
        dictionary.SetActive(false);
        ItemDictionary items = dictionary.AddComponent<ItemDictionary>().Set("itemPrefabs", new List<Item> { sword, potion });
        dictionary.SetActive(true);

        Assert.Equal(1, sword.ID);
        Assert.Equal(2, potion.ID);
        Assert.Same(potion.gameObject, items.GetItemPrefab(2));
        Assert.Null(items.GetItemPrefab(0));
    }
}
