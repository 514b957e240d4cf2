namespace TELTATRA.Source.Opc.Business.Enumerations
{
    /// <summary>
    /// The kind of an item, which says which of its alarm details make alarms. The values follow the
    /// order of the UI's ImportAlarmType. The item views of the DAL use the older names: an Analog
    /// item is a Level item (its level details), a BooleanOn item a Boolean item (its on-hold, i.e.
    /// Boolean, detail) and a BooleanOff item a ValueMatch item (its off-hold, i.e. ValueMatch,
    /// detail).
    /// </summary>
    public enum AlarmType
    {
        Boolean,
        Report,
        Level,
        ValueMatch,
        Watchdog,
        Continuous,
        FormC,
        BooleanOn = Boolean,
        BooleanTransition = Boolean,
        ReportingOnly = Report,
        NoAlarm = Report,
        Analog = Level,
        BooleanOff = ValueMatch
    }

    /// <summary>
    /// The kind of an alarm detail (condition) of an item. Every item carries a Boolean and a
    /// ValueMatch detail, stored under the older names OnHoldState and OffHoldState; a Discrete
    /// condition is the Boolean one.
    /// </summary>
    public enum AlarmDetailsType
    {
        Boolean,
        ValueMatch,
        HiHiLevel,
        HiLevel,
        LoLevel,
        LoLoLevel,
        Threshold,
        RateOfChange,
        OnHoldState = Boolean,
        Discrete = Boolean,
        OffHoldState = ValueMatch,
        Value_Match = ValueMatch
    }

    /// <summary>
    /// How a received value is compared with an alarm's condition value. The runtime, the
    /// migrations and the UI name the same six operators in several ways.
    /// </summary>
    public enum ComparisionOperator
    {
        Equals,
        DoesntEqual,
        GreaterThan,
        GreaterOrEqual,
        LessThan,
        LessOrEqual,
        Equal = Equals,
        NotEqual = DoesntEqual,
        NotEqualsDeprecate = DoesntEqual,
        Greater = GreaterThan,
        GreaterEquals = GreaterOrEqual,
        GreaterThanEqual = GreaterOrEqual,
        Less = LessThan,
        LessEquals = LessOrEqual,
        LessThanEqual = LessOrEqual
    }

    /// <summary>
    /// Whether one bit of an item's value is taken, and how the bit index counts. None, Off and Any
    /// read the whole value, as do the screens' All (all bits) and Integer (the value as a number);
    /// their Single takes the bit at the index, counted from the lowest bit.
    /// </summary>
    public enum BitPickOption
    {
        None,
        BitPickWithFullBitIntepretation,
        BitPickWithReverseBitIntepretation,
        Off = None,
        Any = None,
        All = None,
        Integer = None,
        Single = BitPickWithFullBitIntepretation
    }

    /// <summary>
    /// Whether an item's deadband is a value or a percentage of the condition value.
    /// </summary>
    public enum DeadbandOption
    {
        Absolute,
        Percentage
    }

    /// <summary>
    /// How an OPC UA source signs in.
    /// </summary>
    public enum AuthenticationTypes
    {
        Anonymous,
        Kerberos,
        UserNameAndPassword,
        X509Certificate,
        AnonymousIdentity = Anonymous,
        KerberosIdentity = Kerberos,
        UserNameIdentity = UserNameAndPassword,
        X509CertificateIdentityIdentity = X509Certificate
    }

    /// <summary>
    /// Which endpoint of an OPC UA server is chosen, by its message security.
    /// </summary>
    public enum EndpointSelectionPolicyTypes
    {
        FindSecure,
        FindNoSecurity,
        FindSign,
        FindSignAndEncrypt,
        ConnectUsingUrlOnly,
        Secure = FindSecure,
        SecurityNone = FindNoSecurity,
        SecuritySign = FindSign,
        SecuritySignAndEncrypt = FindSignAndEncrypt,
        All = ConnectUsingUrlOnly
    }

    /// <summary>
    /// What the module's health reports.
    /// </summary>
    public enum ErrorCode
    {
        None,
        HealthWatchdogAlarm,
        SqlServerUnresponsive,
        ModuleNotLicensed,
        ModuleLicenseInViolation,
        ModuleEvaluationExpired,
        TryDispatchFailure,
        SourceNotConfigured,
        NoItemsConfigured,
        WatchdogNotConfigured,
        CloudScadaError
    }
}
