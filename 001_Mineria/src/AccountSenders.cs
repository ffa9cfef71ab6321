/// <summary>
/// Login of an existing player.
/// </summary>
public sealed class abk : RequestBase<PlayerRequest, AccountResponse>
{
    public abk() : base(9, "login")
    {
        SetShowErrors(false);
    }
}

/// <summary>
/// Creation of a new account.
/// </summary>
public sealed class amr : RequestBase<PlayerRequest, AccountResponse>
{
    public amr() : base(10, "create")
    {
        SetShowErrors(false);
    }
}

/// <summary>
/// Sends the verification code to the e-mail address in DeviceId.
/// </summary>
public sealed class CodeService : RequestBase<PlayerRequest, AccountResponse>
{
    public CodeService() : base(11, "email.code")
    {
    }
}

/// <summary>
/// Binds the account to the e-mail: the code in Version, the password in Locale.
/// </summary>
public sealed class RegisterService : RequestBase<PlayerRequest, AccountResponse>
{
    public RegisterService() : base(12, "email.register")
    {
    }
}
