
/*
 * Every main loop state; each component reports one value through its MainLoopState property, as
 * DemoLevelSelectScreen and ExitMenu do for the two screens above.
 */
namespace GameMainLoop
{
    public enum MainLoopStates
    {
        Intro,
        StartMenu,
        Loading,
        RunningGame,
        PauseMenu,
        DeathMenu,
        RunningCutScene,
        Credits,
        ConfirmQuit,
        LevelSelectionMenu,
        Controls,
        HighScores,
        LevelCompleted,
        LevelStartScreen,
        ExitMenu,
        JSDisconect,
        SurvivalLevelSelectionMenu,
        SaveError,
        BuyMe,
        Tips,
        HelpAndOptions,
        BonusScreen,
        WaveStartScreen,
        Massage,
        DemoLevelSelectScreen,
    }
}
