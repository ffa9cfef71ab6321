/*
 * Mail message record serialized under short JSON keys; bit 128 of StateFlags marks it read, and
 * the other bits give its type.
 */
using Mineria.Data;
using SH.Model;

public sealed class MailMessage : ObservableEntity
{
	[fastJSON.SerializedName("ID")]
	public string Id;

	[fastJSON.SerializedName("A")]
	public string Sender;

	[fastJSON.SerializedName("B")]
	public int Category;

	[fastJSON.SerializedName("C")]
	public int Rank;

	[fastJSON.SerializedName("D")]
	public int StateFlags;

	[fastJSON.Transient]
	private string _description;

	public MailMessage()
	{
	}

	[fastJSON.Transient]
	public int Type
	{
		get
		{
			return StateFlags & ~128;
		}
	}

	[fastJSON.Transient]
	public bool IsRead
	{
		get
		{
			return (StateFlags & 128) > 0;
		}
		set
		{
			// Only a false-to-true change acts: it sets the bit, sends this message in a request
			// and raises a change notification; for example, flags 3 become 131 and Type stays 3.
			if (IsRead != value && value)
			{
				StateFlags |= 128;
				MessageHandler1002 handler = new MessageHandler1002();
				ProfileRequest request = new ProfileRequest();
				request.Profile = this;
				handler.Send(request);
				_NotifyPropertyChanged(StringTable.Get2(1990672721));
			}
		}
	}

	[fastJSON.SerializedName("E")]
	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			_SetProperty(StringTable.Get2(1990711945), ref _description, value);
		}
	}
}
