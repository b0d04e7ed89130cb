/*
 * Tests the player's interactions: dragging a card onto a drop area, picking up a coin and opening
 * a chest with E, and collecting pickups into inventory slots. Every object is a circle collider
 * placed by Circle, so nearness is decided by Collider2D.Overlaps, meaning centres closer than the
 * sum of the radii. Input.Press and Release hold keys across engine frames.
 */
using UnityEngine;
using Xunit;

public class InteractionJobsTests
{
    public InteractionJobsTests() => Engine.Reset();

    static GameObject Circle(string name, float x, float y, float radius, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.position = new Vector3(x, y, 0);
        go.AddComponent<CircleCollider2D>().radius = radius;
        return go;
    }

    static GameObject Prompt(GameObject owner)
    {
        var prompt = new GameObject("PressE");
        prompt.transform.SetParent(owner.transform);
        return prompt;
    }

    [Fact]
    public void CardDragsOntoAnAreaAndBackToItsStart()
    {
        // With the camera from Scenes.MainCamera, the card's position follows the mouse
        // coordinates exactly, as the assertions show.
        Scenes.MainCamera();
        GameObject card = Circle("Card", 0, 0, 0.5f);
        card.AddComponent<Asset>();
        Circle("Area", 4, 0, 1f).AddComponent<fordrop>();

        Input.mousePosition = new Vector3(0, 0, 0);
        Input.Press(KeyCode.Mouse0);
        Engine.Frame();
        // With the button still held, the mouse drags the card to (4.3, 0.2), inside the area of
        // radius 1 around (4, 0).
        Input.mousePosition = new Vector3(4.3f, 0.2f, 0);
        Engine.Frame();
        Assert.Equal(new Vector3(4.3f, 0.2f, 0), card.transform.position);
        Input.Release(KeyCode.Mouse0);
        Engine.Frame();
        // Released over the area, the card snaps to the area's centre.
        Assert.Equal(new Vector3(4, 0, 0), card.transform.position);

        Input.mousePosition = new Vector3(4, 0, 0);
        Input.Press(KeyCode.Mouse0);
        Engine.Frame();
        Input.mousePosition = new Vector3(-3, 2, 0);
        Engine.Frame();
        Assert.Equal(new Vector3(-3, 2, 0), card.transform.position);
        Input.Release(KeyCode.Mouse0);
        Engine.Frame();
        // Released away from any area, the card returns to where this drag began, which is the
        // area centre.
        Assert.Equal(new Vector3(4, 0, 0), card.transform.position);
    }

    [Fact]
    public void CoinIsPickedUpWithEOnlyWhenThePlayerIsNear()
    {
        GameObject coin = Circle("Coin", 3, 0, 0.5f);
        GameObject prompt = Prompt(coin);
        coin.AddComponent<CollidableItem>().Set("nomobjet", "coin").pressE = prompt;
        coin.AddComponent<Pick_gold>();
        Engine.Frame();
        GameObject player = Circle("Player", 0, 0, 0.5f, "Player");
        PlayerInventory inventory = player.AddComponent<PlayerInventory>();
        PlayerQuest quest = player.AddComponent<PlayerQuest>();

        Input.Press(KeyCode.E);
        // The centres are 3 apart against radii summing to 1, so there is no overlap: E does
        // nothing and the prompt stays hidden.
        Engine.Frame();
        Assert.False(prompt.activeSelf);
        Assert.Equal(0, inventory.itemCount);
        Input.Release(KeyCode.E);

        // Now 0.5 apart, under 1, so the prompt shows and E takes the coin into the inventory and
        // the quest's collected list.
        player.transform.position = new Vector3(2.5f, 0, 0);
        Engine.Frame();
        Assert.True(prompt.activeSelf);
        Input.Press(KeyCode.E);
        Engine.Frame();
        Assert.Equal(1, inventory.itemCount);
        Assert.Contains("coin", quest.recuperes);
        Assert.True(coin == null);
    }

    [Fact]
    public void ChestOpensOnceWhileThePlayerIsNear()
    {
        Sprite closed = new Sprite(), opened = new Sprite();
        GameObject chest = Circle("Chest", 0, 0, 0.5f);
        SpriteRenderer renderer = chest.AddComponent<SpriteRenderer>();
        renderer.sprite = closed;
        GameObject prompt = Prompt(chest);
        chest.AddComponent<InteractableObject>().Set("coffreOuvert", opened).pressE = prompt;
        GameObject player = Circle("Player", 0.5f, 0, 0.5f, "Player");

        Engine.Frame();
        Assert.True(prompt.activeSelf);
        Input.Press(KeyCode.E);
        Engine.Frame();
        Assert.Same(opened, renderer.sprite);
        // With E still held, a later frame does not open the chest again.
        renderer.sprite = closed;
        Engine.Frame();
        Assert.Same(closed, renderer.sprite);

        player.transform.position = new Vector3(5, 0, 0);
        Engine.Frame();
        Assert.False(prompt.activeSelf);
    }

    [Fact]
    public void PickupsFillTheFreeSlotsAndStayWhenTheInventoryIsFull()
    {
        var panel = new GameObject("InventoryPanel");
        panel.transform.position = new Vector3(100, 100, 0);
        Slot[] slots = new Slot[2];
        for (int i = 0; i < 2; i++)
        {
            var slot = new GameObject("Slot" + i);
            slot.transform.SetParent(panel.transform);
            slot.transform.localPosition = new Vector3(3 * i, 0, 0);
            slots[i] = slot.AddComponent<Slot>();
        }
        InventoryController controller = new GameObject("Inventory").AddComponent<InventoryController>();
        controller.inventoryPanel = panel;
        GameObject player = Circle("Player", 0, 0, 0.3f, "Player");
        // Moving right at 2 units a second puts the player at x = 2t after t seconds; its body
        // lets Physics2D.Step pair it with the trigger pickups.
        player.AddComponent<Rigidbody2D>().velocity = new Vector2(2, 0);
        player.AddComponent<PlayerItemCollector>();
        GameObject[] pickups = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // Pickups sit at x = 2, 4 and 6 and overlap the player within 0.6, so the first is met
            // for x between 1.4 and 2.6.
            pickups[i] = Circle("Pickup" + i, 2 + 2 * i, 0, 0.3f, "Item");
            pickups[i].AddComponent<Item>();
            pickups[i].GetComponent<CircleCollider2D>().isTrigger = true;
        }
        GameObject bare = Circle("Bare", 5, 0, 0.3f, "Item");
        bare.GetComponent<CircleCollider2D>().isTrigger = true;

        Engine.Run(1f);
        // By 1 s the player has reached the first pickup; a copy fills slot 0 and the pickup
        // itself is destroyed.
        Assert.Equal("Pickup0(Clone)", slots[0].currentItem.name);
        Assert.True(pickups[0] == null);
        Engine.Run(1f);
        Assert.Equal("Pickup1(Clone)", slots[1].currentItem.name);
        // By 4 s the player is past x = 5 and x = 6; with both slots full, the third pickup and
        // the trigger without an Item stay.
        Engine.Run(2f);
        GameObject inFirst = slots[0].currentItem, inSecond = slots[1].currentItem;
        // A direct AddItem on a full inventory returns false and leaves both slots as they were.
        Assert.False(controller.AddItem(pickups[2]));
        Assert.True(pickups[2] != null);
        Assert.True(bare != null);
        Assert.Same(inFirst, slots[0].currentItem);
        Assert.Same(inSecond, slots[1].currentItem);
    }
}
