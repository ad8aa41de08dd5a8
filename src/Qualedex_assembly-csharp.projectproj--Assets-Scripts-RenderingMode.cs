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

public static class RenderingModeExtensions {
	// Switches a Standard-shader material between opaque, cutout and the two blended modes, as
	// the shader's own inspector does.
	public static void setRenderingMode(this UnityEngine.Material m, RenderingMode mode) {
		bool blend = mode == RenderingMode.Fade || mode == RenderingMode.Transparent;
		m.SetFloat("_Mode", (float) mode);
		m.SetInt("_SrcBlend", blend ? (mode == RenderingMode.Fade ? 5 : 1) : 1); // SrcAlpha : One
		m.SetInt("_DstBlend", blend ? 10 : 0); // OneMinusSrcAlpha : Zero
		m.SetInt("_ZWrite", blend ? 0 : 1);
		m.renderQueue = mode == RenderingMode.Opaque ? -1 : mode == RenderingMode.Cutout ? 2450 : 3000;
	}
}
