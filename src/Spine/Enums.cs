/*
 * Enums used by the Spine code for blending, path positioning, spacing and rotation, attachment
 * kinds, texture filter, wrap and pixel formats, plus the IUpdatable interface with a single
 * Update method.
 */
namespace Spine {
	public enum BlendMode {
		normal,
		additive,
		multiply,
		screen
	}

	public enum PositionMode {
		Fixed,
		Percent
	}

	public enum SpacingMode {
		Length,
		Fixed,
		Percent
	}

	public enum RotateMode {
		Tangent,
		Chain,
		ChainScale
	}

	public enum AttachmentType {
		Region,
		Boundingbox,
		Mesh,
		Linkedmesh,
		Path
	}

	public enum TextureFilter {
		Nearest,
		Linear,
		MipMap,
		MipMapNearestNearest,
		MipMapLinearNearest,
		MipMapNearestLinear,
		MipMapLinearLinear
	}

	public enum TextureWrap {
		MirroredRepeat,
		ClampToEdge,
		Repeat
	}

	public enum Format {
		Alpha,
		Intensity,
		LuminanceAlpha,
		RGB565,
		RGBA4444,
		RGB888,
		RGBA8888
	}

	public interface IUpdatable {
		void Update();
	}
}
