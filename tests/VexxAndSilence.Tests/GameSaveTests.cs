/*
 * Checks GameSave against a StorageDevice rooted at a new folder under the temp path: in trial
 * mode Save returns false and no file appears, once TrialVersion is false Save succeeds, and a
 * second GameSave initialised on the same device reads the stored high scores back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace VexxAndSilence.Tests
{
    public class GameSaveTests
    {
        [Fact]
        public void HighScoresSaveAndLoadThroughTheStorageDeviceOnlyWhenBought()
        {
            string root = Path.Combine(Path.GetTempPath(), "vexx-save-" + Guid.NewGuid());
            StorageDevice device = new StorageDevice(root);

            GameSave trial = new GameSave();
            trial.Init(device);
            Assert.True(trial.Ready);
            Assert.True(trial.SurvivalHighScoreCheck("Vexx", 500, 2));
            Assert.False(trial.Save());
            Assert.Empty(Directory.GetFiles(root, "*", SearchOption.AllDirectories));

            trial.TrialVersion = false;
            Assert.True(trial.Save());
            Assert.False(trial.SurvivalHighScoreCheck("Silence", 400, 2));

            GameSave loaded = new GameSave();
            loaded.Init(device);
            Assert.Equal(new KeyValuePair<string, int>("Vexx", 500), loaded.SurvivalHighScores[2]);
            // Slot 3, which the test never set, reads back as ("empty", 3).
            Assert.Equal(new KeyValuePair<string, int>("empty", 3), loaded.SurvivalHighScores[3]);
        }
    }
}
