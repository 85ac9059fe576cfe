/*
 * xUnit tests for haogan's affection rules, saving, idle-chatter events and day stories, plus the
 * weighted game pick. Private members of Program and games are reached through reflection. Tests
 * that change shared static state, such as Program.achievements or the game counts, put it back
 * afterwards.
 */
using System.Reflection;
using Xunit;
using 猫娘;

public class HaoganTests
{
    /// <summary>
    /// The tests use 1 for a good-mood day and -1 for an ordinary one.
    /// </summary>
    static void SetFortune(int type) =>
        typeof(Program).GetField("dailyFortuneType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, type);

    [Fact]
    public void ChangeStopsAtMaxGoesDownAndUnlocksAffectionAchievements()
    {
        Helpers.Fresh();
        Program.achievements = new AchievementManager();
        var h = new haogan();
        h.value(995);
        // 995 + 10 passes the cap, so the value lands on MaxAffection and the affection_500 unlock
        // message is printed.
        string shown = Helpers.Capture(() => h.change(10, true));
        Assert.Equal(Constants.MaxAffection, h.get());
        Assert.True(Program.achievements.GetAchievement("affection_500").Unlocked);
        Assert.Contains(Program.achievements.GetAchievement("affection_500").Name, shown);
        Helpers.Capture(() => h.change(Constants.MaxAffection + 5, false));
        // Subtracting MaxAffection + 5 leaves -5, showing there is no lower bound.
        Assert.Equal(-5, h.get());
        Program.achievements = null;
    }

    [Fact]
    public void MoodFollowsThresholdsAndGoodMoodDay()
    {
        var h = new haogan();
        SetFortune(-1);
        // Checks values at and just below each boundary: 40 is Normal, 60 is Suki and 90 is Love.
        var expected = new[] { (39, CatMood.Strange), (40, CatMood.Normal), (59, CatMood.Normal), (60, CatMood.Suki), (89, CatMood.Suki), (90, CatMood.Love) };
        foreach (var (v, mood) in expected) { h.value(v); Assert.Equal(mood, h.Mood); }
        SetFortune(1);
        // A good-mood day turns 0 into Happy but leaves 60 at Suki.
        h.value(0); Assert.Equal(CatMood.Happy, h.Mood);
        h.value(60); Assert.Equal(CatMood.Suki, h.Mood);
        SetFortune(-1);
    }

    [Fact]
    public void SaveAndLoadKeepValueAndGameWins()
    {
        Helpers.Fresh();
        var h = new haogan();
        h.value(123); h.GameWins = 9; h.save();
        var again = new haogan();
        again.load();
        Assert.Equal(123, again.get());
        Assert.Equal(9, again.GameWins);
        SaveHelper.DeleteFile(Constants.AffectionFile);
        // After the file is deleted, load resets the value to 0.
        again.load();
        Assert.Equal(0, again.get());
    }

    [Fact]
    public void TickSetsAnEventThatTheProgramPlays()
    {
        Helpers.Fresh();
        var h = Program.haogan;
        h.value(10);
        haogan.PendingEvent = null;
        // Each tick has a 30% chance to queue an event, so 200 tries make a miss practically
        // impossible.
        for (int i = 0; i < 200 && haogan.PendingEvent == null; i++)
            Helpers.Capture(() => h.Timer_Elapsed(null, null));
        // Stops the timer that each tick re-armed.
        h.speak(false);
        Assert.NotNull(haogan.PendingEvent);
        string tag = haogan.PendingEvent.Split('|')[0];
        // Affection 10 is expected to be below DeepBondThreshold, so "future" is not in the list.
        Assert.Contains(tag, new[] { "hungry", "approach", "play", "gift", "draw", "sing", "dance", "clean", "magic", "story", "lap" });

        Program.item.setquantity(16);
        int before = Program.days.action;
        var play = typeof(Program).GetMethod("HandleInteractiveEvent", BindingFlags.NonPublic | BindingFlags.Static);
        // Answers the event prompt with 2; the event is cleared, affection rises from 10 to 11,
        // and one action is counted.
        Helpers.Capture(() => play.Invoke(null, null), "2\n");
        Assert.Null(haogan.PendingEvent);
        Assert.Equal(11, h.get());
        Assert.Equal(before + 1, Program.days.action);
        h.speak(true);
    }

    [Fact]
    public void DayStoryIsToldOnceAndDayHundredUnlocks()
    {
        Helpers.Fresh();
        Program.achievements = new AchievementManager();
        var h = new haogan();
        Assert.Contains(LocManager.Get("story_25", "猫娘", "主人"), Helpers.Capture(() => h.CheckDayStory(25)));
        // A second telling of day 25 prints nothing, and neither does a non-story day.
        Assert.Equal("", Helpers.Capture(() => h.CheckDayStory(25)).Trim());
        Assert.Equal("", Helpers.Capture(() => h.CheckDayStory(26)).Trim());
        Helpers.Capture(() => h.CheckDayStory(100));
        Assert.True(Program.achievements.GetAchievement("story_100").Unlocked);
        Assert.True(Program.achievements.GetAchievement("day_100").Unlocked);
        Program.achievements = null;
    }

    [Fact]
    public void GamePickFavoursTheLeastPlayedGame()
    {
        var counts = (int[])typeof(games).GetField("_gamePlayCount", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        var pick = typeof(games).GetMethod("PickWeightedGame", BindingFlags.NonPublic | BindingFlags.Instance);
        var saved = (int[])counts.Clone();
        // Overwrites the first six counts; the assertion treats pick 1 as the never-played game
        // and pick 6 as the one played 8 times.
        new[] { 0, 4, 4, 4, 4, 8 }.CopyTo(counts, 0);
        var picked = new int[7];
        // A fixed seed keeps the 3000 picks reproducible.
        var rnd = new System.Random(1);
        for (int i = 0; i < 3000; i++) picked[(int)pick.Invoke(new games(), new object[] { rnd })]++;
        // Counts are restored before the assert so a failure does not leave them changed.
        saved.CopyTo(counts, 0);
        Assert.True(picked[1] > picked[6], $"least played {picked[1]}, most played {picked[6]}");
    }
}
