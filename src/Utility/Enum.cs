namespace DordaTia.Utility {
    /// <summary>
    /// 豋禨濬⺍
    /// </summary>
    public enum CheckType {
        Dongle = 0,

        Mouse = 1
    }

    /// <summary>
    /// 汜傷濬⺍
    /// </summary>
    public enum DevType
    {
        DevType_Normal = 0,//えん忙妏蚚
        DevType_Right = 1,  //v1菴
        DevType_Dongle = 2, //奀諉諳Dongle
        DevType_DongleToDev = 3, //奀諉諳恅掘
    }

    /// <summary>
    /// 渣昫濬⺍
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Values start at 2 and come back from the native upgrade call as this type, so they must
        /// stay in step with its codes.
        /// </summary>
        SUCCESS = 2, //晰奀
        FAIL = 3, //ね奀
        NOT_SUPPORT = 4, //祥渣昫
        NO_DEVICE = 5, //グЯ
    }

    /// <summary>
    /// 陓洘腔恅⺍
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Passed to the native upgrade call, so the values must match what it expects.
        /// </summary>
        UpdateType_110E = 0,
        UpdateType_FLASH = 1,
    }

    /// <summary>
    /// Flow: CheckDevice, then DeviceDetected or NoNeedUpgrade. DeviceDetected leads to Upgrade,
    /// then End.
    /// </summary>
    public enum UpgradeSteps {
        CheckDevice = 0, // 潰脤
        DeviceDetected = 1, // 希絞郖
        NoNeedUpgrade = 2, // 攁剒陓洘
        Upgrade = 3, // 陓洘笴
        End = 4, // 唳掛
    }
}
