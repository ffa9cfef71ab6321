/*
 * Binds BonusQuery to BonusResponse under id 6, with error display turned off.
 */
using Mineria.Network;
using Mineria.GUI;
using Mineria.Utils;

public sealed class UserInfoRequest : RequestBase<BonusQuery, BonusResponse>
{
    public UserInfoRequest()
        :base(6, StringTable.Get2(1990683604)) 
    {
        SetShowErrors(false);
    }
}
