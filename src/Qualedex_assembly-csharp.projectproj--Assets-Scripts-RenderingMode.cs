/// <summary>
/// Values are implicit, 0 to 3 in declared order, so reordering changes any numeric value already
/// stored.
/// </summary>
public enum RenderingMode {
	Opaque,
	Cutout,
	Fade,
	Transparent
}
