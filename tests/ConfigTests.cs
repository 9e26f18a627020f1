using System;
using Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConfigTests
{
    [Fact]
    public void ChaptersFindALevelByChapterAndLevelIds()
    {
        var config = ChapterConfig.SharedConfig;

        Assert.Equal("level_02", config.getLevelByChapterAndLevelIds("chapter_1", "level_01").nextLevelId);
        Assert.Null(config.getLevelByChapterAndLevelIds("chapter_1", "no_such_level"));
        Assert.Throws<NullReferenceException>(() => config.getLevelByChapterAndLevelIds("no_such_chapter", "level_01"));
    }
}
