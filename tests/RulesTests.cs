/*
 * Checks GameUIManager's rule functions against a hand-built game config and stage list, then
 * checks that saving results through the running game keeps the best value of each field.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact] // Scoring, stars, save points, unlocking and asset names follow the config
    public void RulesReadTheGameConfig()
    {
        GameUIManager.userData = new UserData();
        var config = GameUIManager.userData.gameConfig;
        config.pointBonus = new[] { new PointBonus { range = 0.3f, score = 1 } };
        config.pointStar = new[] { 30, 60, 90 };
        config.pointSave = new[] { 0, 30, 60 };
        config.pointSaveDafault = 30;
        config.starToUnlockNewStage = 3;
        // 0.25 falls inside the single 0.3 bonus range and scores 1; 0.35 falls outside it and
        // scores 0.
        Assert.Equal(new[] { 1, 0 }, new[] { 0.25f, 0.35f }.Select(GameUIManager.GetBonusByRange));
        // Stars count the thresholds reached, each one inclusive: 29 reaches none, 30 one, 60 two
        // and 90 all three.
        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { 29f, 30, 60, 90 }.Select(GameUIManager.GetStarByProcess));
        // Save points come back as fractions: 59 reaches the 30 entry and gives 0.3, and 95
        // reaches 60 and gives 0.6.
        Assert.Equal(new[] { 0, 0.3f, 0.6f }, new[] { 29f, 59, 95 }.Select(GameUIManager.GetSavePointByProcess), new Near());
        Assert.Equal(30, GameUIManager.GetMinSavePoint());
        Assert.Equal(60, GameUIManager.GetMaxSavePoint());
        GameUIManager.userData.stages = new List<Stage>
        {
            new Stage { index = 0, id = "a", rank = 3 }, new Stage { index = 1, id = "b" }, new Stage { index = 2, id = "c", rank = 2 },
            new Stage { index = 3, id = "d" },
        };
        // As expected here, b follows a, whose rank 3 meets starToUnlockNewStage, so it unlocks; d
        // follows c, whose rank 2 falls short, so it stays locked.
        Assert.Equal(new[] { 1, 0 }, new[] { "b", "d" }.Select(id => GameUIManager.CheckTrackUnlock(new Stage { id = id }).unlock));
        // The result is the stored stage matched by id, not the Stage object passed in.
        Assert.Same(GameUIManager.userData.stages[1], GameUIManager.CheckTrackUnlock(new Stage { id = "b" }));
        var track = new Track { id = "x" };
        Assert.Equal("x.audio", GameUIManager.GetAssetName<AudioClip>(track));
        Assert.Equal("x.midi", GameUIManager.GetAssetName<byte[]>(track));
    }

    [Fact] // The saved record keeps the best of each result
    public void SaveUserDataKeepsTheBest()
    {
        GameHarness.Start();
        GameUIManager.curStage = GameUIManager.userData.stages[0];
        // The second call is lower in score, rank and process but higher in perfect, so each field
        // should keep the larger of its two values.
        GameUIManager.SaveUserData(50, 80, 2, 60, false);
        GameUIManager.SaveUserData(30, 90, 1, 40, false);
        // Reading the record back from storage checks what was written, not only the copy in
        // memory.
        var stage = ((UserData)StorageHelper.LoadData<UserData>("userdata")).stages[0];
        Assert.Equal(new[] { 50, 90, 2, 60 }, new[] { stage.bestScore, stage.perfect, stage.rank, stage.process });
    }

    /// <summary>
    /// The constant hash sends every pair on to Equals, where a 1e-4 tolerance absorbs float
    /// rounding in fractions such as 0.3.
    /// </summary>
    class Near : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Mathf.Abs(a - b) < 1e-4f;

        public int GetHashCode(float f) => 0;
    }
}
