/*
 * Tests board positions (packing to an int, squared distance, being made unavailable) and checks
 * that the linked list keeps its order when adds and removals interleave.
 */
using Xunit;

public class BoardPositionTests
{
    [Fact]
    public void PositionPacksAndUnpacksAsRowTimesTenPlusColumn()
    {
        Position p = new Position(3, 4);
        Assert.Equal(43, p.ToInt());
        Assert.True(p.Equals(Position.CreatePosition(43)));
        // 3*3 + 4*4 = 25, so the distance is squared and no root is taken.
        Assert.Equal(25, Position.GetSqrtDistance(new Position(0, 0), p));
        p.MakeItUnAvailable();
        Assert.False(p.IsAvailable());
    }

    [Fact]
    public void LinkedListQueueKeepsOrderAcrossRemovals()
    {
        BirzzleLinkedList<int> list = new BirzzleLinkedList<int>();
        for (int i = 0; i < 150; i++)
        {
            list.AddLast(i);
            // The 75 removals on even steps drop 0 to 74 in order, so 75 is first.
            if (i % 2 == 0) list.RemoveFirst();
        }
        Assert.Equal(75, list.Count);
        Assert.Equal(75, list.First);
        Assert.Equal(149, list.Last);
    }
}
