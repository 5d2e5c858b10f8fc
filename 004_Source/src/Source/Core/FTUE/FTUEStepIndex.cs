namespace Source.Core.FTUE
{
    //STEP GROUP ENUMS
    public enum FTUEStepIndex
    {
        /// <summary>
        /// Values are explicit; zero, the default, names no step and the steps start at 1.
        /// </summary>
        UnInitialized = 0,

        FirstStep = 1,

        IntroDelayStep = 2,
        IntroStep = 3,
        PilotIntroStep = 4,

        WalkingStep = 5,
        FlyingStep = 6,

        SpendAllAmmoStep = 7,
        ReloadStep = 8,

        EnemyNameColorInfo = 9,

        GetBlacktuskKillStep = 10,

        GetFragGrenadeKillStep = 11,

        SpawnAirstrikeTargetsStep = 12,
        TriggerAirstrikeStep = 13,
        GetAirstrikeKillsStep = 14,

        SpawnFreePlayEnemiesStep = 15,
        KillBountyStep = 16,
        FreePlayCountdownStep = 17,
        FreePlayStep = 18,

        FirstMenuStep = 19,
        EndRoundRewardsStep = 20,
        StartDecryptingBountyStep = 21,
        UnlockBountyWithCurrencyStep = 22,
        BountyOpenStep = 23,
        BlueprintCompleteStep = 24,
        GoToArmoryStep = 25,
        SelectPrimaryWeaponInArmoryStep = 26,
        SelectNewlyUnlockedWeaponStep = 27,
        EquipNewlyUnlockedWeaponStep = 28,
        GoBackToHomeScreenStep = 29,
        EnterAliasStep = 30,
        TutorialEndMessageBoxStep = 31,

        /// <summary>
        /// LastStep, 32, closes the linear range, and dynamic steps sit far apart, starting at
        /// 1001.
        /// </summary>
        LastStep = 32,
        InvalidDynamicStep = -1,//Set on data since it is ongoing (if we are in an on going dynamic step)

        //DYNAMIC STEPS
        DynamicFuelStep = 1001,
    }
}
