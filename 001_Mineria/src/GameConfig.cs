/*
 * Holds the game's tunable constants, each field stored under a short JSON key given by
 * SerializedName; the field initializers are what a GameConfig created with new holds. On first
 * read, Current loads the instance from persistent storage under V5/ConstantDataVO, and its setter
 * replaces and saves it. Both paths then run Activate, which copies the tile size, the idle
 * threshold and three Message thresholds into other classes' statics and refreshes the battery
 * option. The static Find overloads turn tables into an index, a clamped one-based entry or a
 * value snapped to a step; Passed and GetDynamicHoldingTime apply them to this config's tables.
 */
using System;
using fastJSON;

public sealed class GameConfig
{
    [SerializedName("A")]
    public string ConfigName;

    [SerializedName("H")]
    public long[][] LevelStepTable;

    #region Currency & Resource

    /// <summary>
    /// 最大银币数配置.
    /// </summary>
    [SerializedName("B")]
    public int MaxSilverCoinNumber = 15;

    /// <summary>
    /// 银币可储备时间，单位为“秒”.
    /// </summary>
    [SerializedName("C")]
    public int AccumulateSilverCoinInterval = 24 * 60 * 60;

    [SerializedName("E")]
    public int[] HeroExpPacketConversionRate = new int[] { 0, 250, 1000 };

    /// <summary>
    /// Scales the base 0.15 when Activate sets CoordinateConverter.TileSize: the default 1 gives
    /// 0.15, and 2 would give 0.3.
    /// </summary>
    [SerializedName("F")]
    public float TileSizeFactor = 1f;

    /// <summary>
    /// 5 * 60 gives 300. Activate copies this into TouchGestureListener.IdleThreshold, so changing
    /// the field alone later does not reach the listener.
    /// </summary>
    [SerializedName("G")]
    public float IdleThreshold = 5 * 60;

    #endregion

    /// <summary>
    /// Activate copies this into Message.TroopAttackIntervalThreshold; like the other copied
    /// values, the copy is taken only when Activate runs.
    /// </summary>
    [SerializedName("I")]
    public int TroopAttackIntervalThreshold = 20;

    [SerializedName("J")]
    public int MaxTranSilverCoin = 100;

    [SerializedName("K")]
    public int[] TrainTroopNeedSilverCoins = new int[] { 50, 250, 1000 };

    [SerializedName("L")]
    public int ShopArmyRefreshInterval = 15;

    [SerializedName("M")]
    public int MaxArmysNumber = 3;

    /// <summary>
    /// Defaults to 120 (2 * 60); Activate copies it into Message.MobilizeCd.
    /// </summary>
    [SerializedName("N")]
    public int MobilizeCd = 2 * 60;

    /// <summary>
    /// 远征需要本国战报数。
    /// </summary>
    [SerializedName("O")]
    public int BattleMapVictoryCount = 15;

    /// <summary>
    /// 远征最大可储存胜利徽章数。
    /// </summary>
    [SerializedName("P")]
    public int BattleMapMaxVictoryCount = 10;

    /// <summary>
    /// 远征徽章1档加速时间，单位为“秒”
    /// </summary>
    [SerializedName("R")]
    public int LowLevelBadgeMappingTime = 60;

    /// <summary>
    /// 远征1档徽章转换所需徽章数
    /// </summary>
    [SerializedName("Q")]
    public int LowLevelBadgeConsumption = 5000;

    /// <summary>
    /// 此后开矿投入随机事件。
    /// </summary>
    [SerializedName("S")]
    public int MineExtraEventsThresholdHour = 50;

    /// <summary>
    /// 英雄扫荡级别限制.
    /// </summary>
    [SerializedName("U")]
    public int HeroRaidsLimitation = 200;

    /// <summary>
    /// 不足本国战报碉楼怪总等级.
    /// </summary>
    [SerializedName("V")]
    public int LimitationsOfCaptureFortress = 720;

    /// <summary>
    /// 碉楼收储速度。
    /// 单位：徽章/小时
    /// </summary>
    [SerializedName("W")]
    public int FortressHourlyOutput = 10;

    /// <summary>
    /// 碉楼会自动停止产生徽章的上限
    /// </summary>
    [SerializedName("X")]
    public int FortressMaxTimeToOutput = 6 * 12;

    [SerializedName("Y")]
    public int BattleMapDefenseArmyTimeToLive = 4 * 60 * 60;
    
    [SerializedName("Z")]
    public int[] BPBaseFactor = new int[] { 15, 30, 60 };

    [SerializedName("AA")]
    public float BPSpendCoefA = 0.05f;

    [SerializedName("AB")]
    public float BPSpendCoefB = 360f;

    [SerializedName("AC")]
    public float BPRecoverCoefA = 1f;

    [SerializedName("AD")]
    public float BPRecoverCoefB = 0.1f;

    [SerializedName("AE")]
    public int CaptureRecordBonusThreshold = 48;

    [SerializedName("AF")]
    public int DrawCaptureRecordThreshold = 1000;

    [SerializedName("AG")]
    public float CaptureBonusFactor = 0.1f;

    [SerializedName("AH")]
    public float DrawCaptureCoefFactor = 1f;

    [SerializedName("AI")]
    public int BPDefaultUpdateInterval = 20;

    [SerializedName("AJ")]
    public int BPMobilizeCostInterval = 100;

    [SerializedName("AK")]
    public int FightingOpponentsBPReduction = 15;

    [SerializedName("AL")]
    public int FightingOpponentsRecoveryUpdateInterval = 300;

    [SerializedName("AM")]
    public int BPRecoveryTimeElapseFactor = 10;

    [SerializedName("AN")]
    public int BPRecoveryInterval = 12 * 60 * 60;

    [SerializedName("AO")]
    public float SolitaryPowerThreshold = 0.2f;

    [SerializedName("AP")]
    public int DefifitBoostThreshold = 3;

    [SerializedName("AQ")]
    public int OccupationGarrisonMaxThreshold = 500;
    [SerializedName("AR")] public int MobilizeCoolDown3DigMaxValue = 2;
    [SerializedName("AS")] public float DarkMistZoomCoef = 5f;
    [SerializedName("AT")] public float DarkMistZoomCoefExt = 2.5f;
    [SerializedName("AU")] public float DarkMistOffsetUp = 3f;
    [SerializedName("AV")] public float DarkMistCfgLifeTime = 30f;

    /// <summary>
    /// Activate copies this into Message.LimitTraumasMaxThreshold.
    /// </summary>
    [SerializedName("AW")]
    public int LimitTraumasMaxThreshold = 1000;

    /// <summary>
    /// 180000 by default. UnitSelectionView takes this as its countdown budget and divides by 1000
    /// for display, so at the default its countdown starts at 180 seconds.
    /// </summary>
    [SerializedName("AX")]
    public long TrainingMaxTimeInterval = 3 * 60 * 1000;
    
    /// <summary>
    /// 免费训练难度局限等级
    /// </summary>
    [SerializedName("AY")] public int FreeTrainingDifficultyLevel = 20;

    /// <summary>
    /// 免费训练复合波数
    /// </summary>
    [SerializedName("AZ")] public int FreeTrainingWaves = 20;

    [SerializedName("BA")] public int DailyTrainingTimesLimitation = 20;
    [SerializedName("BB")] public int TrainingOpponentPower = 200;
    [SerializedName("BC")] public int TrainingOpponentPowerFanatic = 200;
    [SerializedName("BE")] public float PowerLimitFactor = 0.1f;
    [SerializedName("BF")] public float PowerAutoGenerateFactor = 0.2f;
    [SerializedName("BG")] public int RecentOpponentsMaxCount = 10;

    [SerializedName("BH")] public int RecentOpponentsValidTime = 180;
    [SerializedName("BK")] public long[] ShopRefreshPriceList = new long[] { 1000, 10000, 50000, 100000 };
    [SerializedName("BL")] public int ShopRefreshNumberLimit = 10;
    [SerializedName("BM")] public float RecentOpponentCloseScoreCoef = 0.15f;
    [SerializedName("BN")] public string EventSessionInterval = "60;86400";
    /// <summary>
    /// Base value for GetDynamicHoldingTime: returned unscaled when the indices fall outside
    /// FortressMineDynamicHoldingTimes, and multiplied by the table entry otherwise.
    /// </summary>
    [SerializedName("BO")] public int NotifyResumeReferenceTime = 60;
    [SerializedName("BQ")] public int MaxDiscountTime = 24 * 60 * 60;
    [SerializedName("BR")] public int HeroBoxMaxDiscountTime = 20;
    [SerializedName("BS")] public int ItemBoxMaxDiscountTime = 5;
    [SerializedName("BT")] public long[] TssPrices = new long[] { 0, 100, 1000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000 };
    [SerializedName("BU")] public int AmountOfTssPrice = 4;
    [SerializedName("BV")] public int NotifyPushCacheMaxNumber = 50;
    [SerializedName("BW")] public int FactionAppointmentRequestableCount = 5;
    [SerializedName("BX")] public int AppointmentRequestInterval = 10;
    [SerializedName("BY")] public int AppointmentSecurityInterval = 60;
    [SerializedName("CC")] public int TrophyHuntingConstraintAtkRestPref = 50;
    [SerializedName("CD")] public int TrophyHuntingConstraintRetaliationRestPref = 3;
    [SerializedName("CE")] public int TrophyHuntingAmmoBonus = 2000;
    [SerializedName("CF")] public int DrawCaptureRecordThresholdReally = 1;
    [SerializedName("CG")] public int FortressRaidsIntervalThreshold = 5;
    [SerializedName("CP")] public float FreeBatchTime = 40f;
    [SerializedName("CR")] public float BossRealtimeSyncInterval = 0.1f;
    [SerializedName("CS")] public float BossEventSyncInterval = 0.5f;
    [SerializedName("CT")] public int BossHomeAidLimitation = 5;
    [SerializedName("CU")] public float BossPondSurroundingMaskSize = 14f;
    [SerializedName("CV")] public float BossPondSurroundingMinMoveRange = 5f;
    [SerializedName("CW")] public float BossPondSurroundingMaxMoveRange = 14f;
    [SerializedName("CX")] public long[] MarketBuyQuantityPrices = new long[] {100000, 100000, 1000000, 5000000 };
    [SerializedName("CY")] public long[] DmgPurchaseLevels = new long[] { 5, 5, 5, 5, 5, 10, 10, 10, 10, 10, 25, 25, 25, 25, 25, 50, 50, 50, 50, 50 };
    /// <summary>
    /// Twenty one-based entries that Passed reads through Find(long[], int): level 1 needs 120,
    /// level 20 needs 600, and any level above 20 reuses 600.
    /// </summary>
    [SerializedName("CZ")] public long[] DmgPurchaseValueCoefs = new long[] {120, 145, 170, 195, 220, 245, 270, 295, 320, 345, 370, 395, 420, 445, 470, 495, 520, 545, 570, 600 };
    [SerializedName("DA")] public int MarketPublicationHoldTime = 12 * 60 * 60;
    [SerializedName("DB")] public float MarketPublicationInterval = 3600;
    [SerializedName("DC")] public int MarketPublicationRestitutionPerc = 30;
    [SerializedName("DE")] public int AssetsCouldInPublicationOfMarket = 10;
    [SerializedName("DF")] public int AssetsCouldInMarket = 20 * 60;
    
    /// <summary>
    /// Any value above zero makes GuildGiftDisabled true.
    /// </summary>
    [SerializedName("DG")] public int GuildGiftDisabledFlag = 0;
    [SerializedName("DH")] public int ShopDisabledFlag = 0;
    [SerializedName("GA")] public long guild_foundation_price;
    [SerializedName("GB")] public int guild_name_length = 1;
    [SerializedName("GC")] public long[] PowerLevels = new long[0];
    [SerializedName("GD")] public int MaxShareCount;
    [SerializedName("GE")] public int MaximumGuildMembers;
    [SerializedName("GF")] public int dgt;
    [SerializedName("GG")] public long[] dfv = new long[] { 0 };
    [SerializedName("GH")] public long[] dfu = new long[] { 0 };
    [SerializedName("GI")] public int ReferralMaxLevel;

    [SerializedName("DI")] public string BossDamageWeigh = "180000;1000,2000;0";
    [SerializedName("DJ")] public int RelationshipBringUpTime = 15;

    [SerializedName("DK")] public int RelationshipBringUpCostHours = 30 * 60;//秒
    [SerializedName("DL")] public int RelationshipInvitation = 7;
    [SerializedName("DM")] public int DailyTimesOfChivalrousDemand = 20;
    [SerializedName("DN")] public int MaxTraningTime = 24 * 60 * 60;   //最大锻炼时长 秒
    [SerializedName("DO")]
    public int FortressCaptureLimit;
    /// <summary>
    /// Rows are picked by the first argument of GetDynamicHoldingTime and columns by the second. It
    /// starts null, and that method reads its Length without a null check, so it must be set before
    /// the method is called.
    /// </summary>
    [SerializedName("BP")] public float[][] FortressMineDynamicHoldingTimes = null;

    [SerializedName("BJ")] public long[] OopsyChivalrousDemandPercentage = null;

    [SerializedName("CH")] public long[][] TravelStepTable;
    [SerializedName("CI")] public long[][] TrophyHuntingRuneBonus;
    [SerializedName("CJ")] public float[] RecentOpponentNPCScoreCoef;
    [SerializedName("CK")] public long[][] RecentOpponentScoreCoefs;
    [SerializedName("CL")] public long[][] RecentOpponentNPCScoreCoefs;
    /// <summary>
    /// Read as bit flags: the bit with value 2 drives CrossKingdomArmyOperationEnabled and the bit
    /// with value 8 drives ShopDisabled; 10 turns on both, and 6 turns on only the first.
    /// </summary>
    [SerializedName("CM")] public int RecentOpponentOptions;
    [SerializedName("CN")] public long[] RecentOpponentLevelOffsets;
    [SerializedName("CO")] public long[] RecentOpponentPowerOffsets;
    [SerializedName("EA")] public long[][] CrystalRestoreCost;
    [SerializedName("EB")] public long[][] MithrilRestoreCost;
    [SerializedName("EC")] public long[][] GoldRestoreCost;
    [SerializedName("ED")] public int[] ExtraBuilderCost = new int[] { 0 };
    [SerializedName("EE")] public int[] ExtraSageCost = new int[] { 0 };
    [SerializedName("EF")] public float IslandResourceCostRatio = 1f;
    [SerializedName("EG")] public float IslandTimeCostRatio = 1f;
    [SerializedName("EH")] public float RepairResourceRatio = 1f;
    [SerializedName("EI")] public float RepairTimeRatio = 1f;
    [SerializedName("EJ")] public float HealingCancelGetBack = 1f;
    [SerializedName("EK")] public float NextHarvestMinimumFactor = 1f;
    [SerializedName("EL")] public int FirstTrainingTroopShowGuideSpace;
    [SerializedName("EM")] public int CombatLockTime;
    [SerializedName("EN")] public int SpyRevealTime;
    /// <summary>
    /// Has no stored value of its own; it returns SpyRevealTime.
    /// </summary>
    [Transient] public int SpyCooldown { get { return SpyRevealTime; } }
    [SerializedName("EO")] public int ExemptRelocationCityHallLevel;
    [SerializedName("EP")] public float DefenseRecoverRate;
    [SerializedName("EQ")] public int ReferralGiftDuration;
    [SerializedName("ER")] public int[] FpsLevels = new int[] { 15, 30, 60 };
    [SerializedName("ES")] public long[] GuildGiftLevels = new long[] { 0 };
    [SerializedName("ET")] public long[] TempleTroopCaps = new long[] { 0 };
    [SerializedName("EU")] public float BaseViewScale = 1f;
    [SerializedName("EV")] public float SpyTimeOffset;
    [SerializedName("EW")] public int AttackTimeOffset;
    [SerializedName("EX")] public int LordAttackLockPeriodForTemple;
    [SerializedName("EY")] public int LordAttackLockPeriodForCity;
    [SerializedName("EZ")] public int MinDragonBallAlertLevel;
    [SerializedName("FA")] public int dfm;
    [SerializedName("FB")] public int dgi;
    [SerializedName("FC")] public string ChatStickerToken;
    [SerializedName("HA")] public int CitySpyExtra;
    [SerializedName("HB")] public int ArmyQueueLimit = 10;
    /// <summary>Minutes a cell shows as attacked after its last attack.</summary>
    [SerializedName("HM")] public int AttackCooldown = 60;
    /// <summary>Divisor of a mine's capacity for the load of another player's army there.</summary>
    [SerializedName("HN")] public float ddo = 1f;
    /// <summary>Seconds a temple stays protected after it changes owner.</summary>
    [SerializedName("HO")] public int ddd = 24 * 60 * 60;
    /// <summary>
    /// The size of a new layout in the layout scene, in tiles; at it the city camera has scale 1.
    /// </summary>
    [SerializedName("HZ")] public int DefaultCitySize = 90;

    #region Logical Helper Methods

    /// <summary>
    /// True whenever the bit with value 2 is set in RecentOpponentOptions, whatever the other bits
    /// hold.
    /// </summary>
    [Transient]
    public bool CrossKingdomArmyOperationEnabled { get { return (RecentOpponentOptions & 2) > 0; } }
    [Transient]
    public bool ShopDisabled { get { return (RecentOpponentOptions & 8) > 0; } }
    [Transient]
    public bool GuildGiftDisabled { get { return GuildGiftDisabledFlag > 0; } }

    /// <summary>
    /// 根据给定的数组和目标值，计算目标值对应数组的下标。
    /// </summary>
    /// <param name="a">数组</param>
    /// <param name="b">目标值</param>
    /// <returns>目标值对应数组的下标值</returns>
    public static int Find(long[] a, long b)
    {
        // Counts the leading entries not greater than b. For an ascending array that is the index
        // of the first entry above b, or a.Length when there is none. With TssPrices, b = 150
        // passes 0 and 100 and stops at 1000, giving 2; any negative b gives 0.
        int i = 0;
        for(; i<a.Length && b >= a[i]; ++i)
        {
        }
        return i;
    }
    public static long Find(long[] a, int b)
    {
        // Clamps b to 1..a.Length and reads a[b - 1], a one-based lookup: with
        // DmgPurchaseValueCoefs, b = 0 or 1 gives 120, b = 3 gives 170 and b = 99 gives 600. An
        // empty array gives index -1 and throws.
        return a[Math.Min(Math.Max(b, 1), a.Length)-1];
    }

    public static long Find(long[][] a, long b)
    {
        // Each row holds a start and a step. The loop stops at the first row whose start exceeds
        // b, so the row before it is the one used.
        int i = 0;
        for (; i < a.Length; ++i)
        {
            if (a[i][0] > b)
                break;
        }
        // Steps back to the last row whose start is not above b, or to row 0 when b lies below
        // every start; an empty table makes the following a[0] read throw.
        i = Math.Max(0, i - 1);
        // Snaps b to the nearest step from the row's start: with rows {0,10} and {100,50}, b = 137
        // uses row 1 and gives 100 + 50 * Round(0.74) = 150, and b = -7 uses row 0 and gives -10.
        // Math.Round rounds halves to even, so half a step rounds down and one and a half rounds
        // up to two.
        return a[i][0] + a[i][1] * (long)Math.Round((b - a[i][0]) / (float)a[i][1]);
    }

    public bool Passed(System.DateTime a, int b)
    {
        // The seconds elapsed since a on the server-corrected clock must reach the one-based entry
        // b of DmgPurchaseValueCoefs; with b = 2 the wait is 145 seconds.
        return (ServerClock.Now() - a).TotalSeconds >= Find(DmgPurchaseValueCoefs, b);
    }

    /// <summary>
    /// Same test as Passed under another name.
    /// </summary>
    public bool CanHarvest(System.DateTime a, int b) { return Passed(a, b); }

    public int GetDynamicHoldingTime(int a, int b)
    {
        int result = NotifyResumeReferenceTime;
        // Both indices are range-checked; pairs out of range, negative ones included, fall back to
        // NotifyResumeReferenceTime unscaled.
        if (0 <= a && a < FortressMineDynamicHoldingTimes.Length && 0 <= b && b < FortressMineDynamicHoldingTimes[a].Length)
        {
            // The product is truncated toward zero: 60 times 1.5 gives 90, and 60 times 0.99 gives
            // 59.
            result = (int)(NotifyResumeReferenceTime * FortressMineDynamicHoldingTimes[a][b]);
        }
        return result;
    }

    #endregion

    #region System Singleton Implementation

    /// <summary>
    /// 获取当前的常量配置
    /// </summary>
    [Transient]
    public static GameConfig Current
    {
        get
        {
            // The first read loads the stored config. If that yields null, Activate does nothing
            // and the next read tries storage again.
            if (s_instance == null)
            {
                s_instance = StorageHelper.ReadFromPersistent<GameConfig>(@"V5/ConstantDataVO");
                Activate();
            }
            return s_instance;
        }
        set
        {
            // Null assignments are ignored, so the stored instance and the activated values stay
            // as they were.
            if (value != null)
            {
                s_instance = value;
                // Saves before activating, so the stored data matches what Activate applies.
                StorageHelper.SaveToPersistent<GameConfig>(s_instance, @"V5/ConstantDataVO");
                Activate();
            }
        }
    }
    [Transient]
    static GameConfig s_instance = null;
    /// <summary>
    /// Pushes config values into other classes' static settings. It must run again whenever
    /// s_instance is replaced, which both accessors of Current do.
    /// </summary>
    static void Activate()
    {
        if (s_instance != null)
        {
            CoordinateConverter.TileSize = 0.15f * s_instance.TileSizeFactor;
            Mineria.HumanInput.TouchGestureListener.IdleThreshold = s_instance.IdleThreshold;
            Message.TroopAttackIntervalThreshold = s_instance.TroopAttackIntervalThreshold;
            Message.MobilizeCd = s_instance.MobilizeCd;
            Message.LimitTraumasMaxThreshold = s_instance.LimitTraumasMaxThreshold;
            GameSettings.RefreshBatteryOption();
        }
    }

    #endregion
}
