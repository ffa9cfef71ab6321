using System;
using Mineria.Network;
using Xunit;

public class JsonTests
{
    [Fact]
    public void RequestTravelsUnderItsSerializedNames()
    {
        GuildSearchRequest request = new GuildSearchRequest();
        request.SetKeyword("k");
        request.offset = 20;
        request.count = 10;
        request.Signature = "s";

        string json = fastJSON.JSON.ToJson(request);
        Assert.Equal("{\"A\":20,\"B\":\"k\",\"C\":10,\"ZZ\":\"s\"}", json);

        GuildSearchRequest back = fastJSON.JSON.FromJson<GuildSearchRequest>(json);
        Assert.Equal("k", back.GetKeyword());
        Assert.Equal(20, back.offset);
        Assert.Equal(10, back.count);
        Assert.Equal("s", back.Signature);
    }

    [Fact]
    public void ResponseReadsNestedErrorAndTimes()
    {
        DateTime arrival = new DateTime(2024, 5, 1, 12, 30, 15, DateTimeKind.Utc);
        BaseResponse ok = new BaseResponse();
        ok.ArrivalTime = arrival;
        BaseResponse okBack = fastJSON.JSON.FromJson<BaseResponse>(fastJSON.JSON.ToJson<BaseResponse>(ok));
        Assert.True(BaseResponse.SUCCESS(okBack));
        Assert.Equal(arrival, okBack.ArrivalTime);

        BaseResponse failed = fastJSON.JSON.FromJson<BaseResponse>("{\"ERR\":{\"A\":7,\"B\":\"m\"},\"ARR\":\"2024-05-01T12:30:15Z\"}");
        Assert.False(BaseResponse.SUCCESS(failed));
        Assert.Equal(7, failed.Error.Id);
        Assert.Equal("m", failed.Error.Message);
        Assert.Equal(arrival, failed.ArrivalTime);
    }
}
