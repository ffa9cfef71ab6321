/// <summary>
/// Produces a 64-byte digest from eight state words. WriteHash first calls fpg, then writes state0
/// through state7 with ByteConverter.fvv at pos, pos + 8, up to pos + 56, so the buffer needs 64
/// free bytes from pos. It then calls Reset, which resets the base and reloads the eight fixed
/// starting words, so the same instance can take the next message. The copy constructor hands the
/// source to the base constructor.
/// </summary>
public sealed class BlockDigest : DigestBase
{
	public BlockDigest()
	{
	}

	public BlockDigest(BlockDigest srcMessage) : base(srcMessage)
	{
	}

	public override string AlgorithmName
	{
		get
		{
			return StringTable.Get2(1990692401);
		}
	}

	public override int GetDigestSize()
	{
		return 64;
	}

	public override int WriteHash(byte[] buffer, int pos)
	{
		this.fpg();
		ByteConverter.fvv(this.state0, buffer, pos);
		ByteConverter.fvv(this.state1, buffer, pos + 8);
		ByteConverter.fvv(this.state2, buffer, pos + 16);
		ByteConverter.fvv(this.state3, buffer, pos + 24);
		ByteConverter.fvv(this.state4, buffer, pos + 32);
		ByteConverter.fvv(this.state5, buffer, pos + 40);
		ByteConverter.fvv(this.state6, buffer, pos + 48);
		ByteConverter.fvv(this.state7, buffer, pos + 56);
		this.Reset();
		return 64;
	}

	public override void Reset()
	{
		base.Reset();
		this.state0 = 7640891576956012808UL;
		this.state1 = 13503953896175478587UL;
		this.state2 = 4354685564936845355UL;
		this.state3 = 11912009170470909681UL;
		this.state4 = 5840696475078001361UL;
		this.state5 = 11170449401992604703UL;
		this.state6 = 2270897969802886507UL;
		this.state7 = 6620516959819538809UL;
	}
}
