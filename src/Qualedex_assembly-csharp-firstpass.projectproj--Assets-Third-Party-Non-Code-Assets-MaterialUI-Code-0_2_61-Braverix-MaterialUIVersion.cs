/// <summary>
/// Holds the MaterialUI version number as a compile-time string constant.
/// </summary>
public static class MaterialUIVersion {
	public const string currentVersion = "0.2.61";
}
