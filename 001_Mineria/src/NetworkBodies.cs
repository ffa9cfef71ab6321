using Mineria.Network;

/// <summary>
/// The body of a city batch (command 100).
/// </summary>
public class ChannelRequestData : BaseRequest
{
}

public class ChannelResponseBody : BaseResponse
{
}

public class ServerRequestInput : BaseRequest
{
}

public class ItemListResponse : BaseResponse
{
}

public class SyncResponse : BaseResponse
{
}

public class ServerResponse1002 : BaseResponse
{
}
