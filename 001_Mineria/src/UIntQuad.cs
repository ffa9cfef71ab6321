/// <summary>
/// Four unsigned edges, left, top, right and bottom, held as plain fields.
/// </summary>
internal struct UIntQuad {
	public uint Left;
    public uint Top;
    public uint Right;
    public uint Bottom;
}
