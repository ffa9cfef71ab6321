/*
 * Pushes 1 to 5 into a buffer of capacity 3; the oldest two drop out but indexes stay absolute, so
 * 4 sits at index 3, and after Clear, Last is 0.
 */
using Mineria.Data;
using Xunit;

public class CircularBufferTests
{
    [Fact]
    public void KeepsTheLastItemsWithAbsoluteIndexes()
    {
        CircularBuffer<int> buffer = new CircularBuffer<int>(3);
        for (int i = 1; i <= 5; i++)
            buffer.Push(i);

        Assert.Equal(3, buffer.Length);
        Assert.Equal(2, buffer.FirstIndex);
        Assert.Equal(3, buffer.First);
        Assert.Equal(5, buffer.Last);
        Assert.Equal(4, buffer[3]);

        buffer.Clear();
        Assert.Equal(0, buffer.Length);
        Assert.Equal(0, buffer.Last);
    }
}
