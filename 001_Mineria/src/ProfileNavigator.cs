using SH.Model;

/// <summary>
/// Opens a lord's profile: the dialog of the lord's city, whose lord panel asks for the lord's
/// profile (426). The city is found by the lord (426 with the lord and no cell).
/// </summary>
public static class ProfileNavigator
{
	public static void hba(LordInfo lord)
	{
		ChannelRequestType request = new ChannelRequestType();
		request.gyn = lord;
		new rq().Send(request).SetMainThreadHandler(delegate(ChannelResponseType response, Message message) {
			if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Cell != null)
				MapCellDialog.Show(response.Cell, 0);
		});
	}
}
