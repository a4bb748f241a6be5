using UnityEngine;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchReachesTheTitlePage()
    {
        BookController book = Kit.Book();
        Assert.Equal(20, book.englishPages.Count);
        Assert.True(Kit.Printed("[analytics] session start"));
        Assert.True(Kit.Printed("[scene] add Page0"));
    }
}
