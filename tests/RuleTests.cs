using System;
using System.Reflection;
using System.Runtime.Serialization;
using typingCS;
using Xunit;

public class RuleTests
{
    [Fact]
    public void ReportFigures()
    {
        MainForm.K2Mode = 18;
        MainForm.LOG_NUM = 100;
        // 120 characters, 10 of them kanji, in one minute (300 fifths of a second), 5 misses.
        Data d = new Data(120, 10, 300, 5, 5050);
        Assert.Equal(8u, d.kanji2);
        Assert.Equal(128u, d.ok2);
        Assert.Equal(120u, d.speed);
        Assert.Equal(128u, d.speed2);
        Assert.Equal((96u, 24u), (d.ratio_w, d.ratio_d));
        Assert.Equal((2u, 13u), (d.cpc_w, d.cpc_d));
        Assert.Equal(8u, d.k_ratio);
        Assert.Equal((50u, 50u), (d.per_w, d.per_d));
    }
}
