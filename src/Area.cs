/// <summary>
/// A drop area for cards: Asset calls OnCardDrop on the one under a dropped card.
/// </summary>
public interface Area
{
    void OnCardDrop(Asset asset);
}
